/*
 * Receives client messages and answers them as JSON. getdata sends a message carrying the
 * "@newpage@" marker to the chunked upload; everything else goes to getjson, which picks a handler
 * class by name and wraps its output in an envelope. Uploads append base64 chunks to a file under
 * the "files" folder of the application directory and record the attachment on the last chunk.
 * Downloads read the same folder and return one base64 chunk per request; the client sends back
 * index, total and, for text, the detected encoding. FilePath keeps every file name inside that
 * folder.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;


namespace appserver.json
{
    public class common
    {
        /// <summary>
        /// Doubles single quotes so values can be placed in quoted SQL literals; null is returned
        /// as null.
        /// </summary>
        private static string Esc(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Resolves fname against root\files and normalizes it, then throws
        /// UnauthorizedAccessException unless the result lies under that folder, so "../x.txt" is
        /// refused. The prefix ends with a separator so that a sibling such as "files2" does not
        /// match, and the comparison ignores case.
        /// </summary>
        private static string FilePath(string root, string fname)
        {
            string baseDir = Path.GetFullPath(Path.Combine(root, "files"));
            string full = Path.GetFullPath(Path.Combine(baseDir, fname));
            string prefix = baseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException();
            return full;
        }

        /// <summary>
        /// Only the marker tells an upload chunk apart; a message without it is treated as a
        /// handler request.
        /// </summary>
        public String getdata(String AcceptData)
        {
            String pagemark = "@newpage@";//每一次上传文件传输的字符之后要增加这个标记
            String result = "";
            int index = AcceptData.IndexOf(pagemark);
            if (index > -1)
            {
                result = upfileapp(AcceptData);

            }
            else
            {
                result = getjson(AcceptData);

            }
            return result;

        }
        
        /// <summary>
        /// Decodes a base64 chunk and appends it, creating the file when it is absent. Chunks must
        /// therefore arrive in order.
        /// </summary>
        public void upaction(String data,string path)
        {
           
            byte[] photobyte = Convert.FromBase64String(data);
            FileStream tmpstream = new FileStream(path, FileMode.Append, FileAccess.Write);
            tmpstream.Write(photobyte, 0, photobyte.Length);
            tmpstream.Flush();
            tmpstream.Close();
        }
        /// <summary>
        /// Text before the marker holds the parameters and text after it holds the base64 chunk.
        /// index and total are compared as strings, so the final chunk is the one whose index text
        /// equals total.
        /// </summary>
        public String upfileapp(String data)
        {
            String pagemark = "@newpage@";//每一次上传文件传输的字符之后要增加这个标记
            int page = data.IndexOf(pagemark);
            String Parmsconent = data.Substring(0, page);
            try
            {
                String fname = Parmsconent.Request("fname");
                String total = Parmsconent.Request("total");
                String index = Parmsconent.Request("index") == null ? "1" : Parmsconent.Request("index");

                String result = "success";
                String tPath = FilePath(Application.StartupPath, fname);
                // On the final chunk the attachment is recorded. With wend "1" or no fid, the row
                // goes into sdoa001 with the title, key, file name and user id; otherwise it goes
                // into sdpz027 with the form id, title, file name and user name. The row is
                // inserted before this chunk's bytes are written.
                if (index == total)
                {
                    String fid = Parmsconent.Request("fid") == null ? "" : Parmsconent.Request("fid");
                    String idname = Guid.NewGuid().ToString();
                    String tname = Parmsconent.Request("tname").ToString();
                    String now = DateTime.Now.ToString("yyyy-MM-dd");
                    String username = Parmsconent.Request("username");
                    String keyid = Parmsconent.Request("keyid")==null?"":Parmsconent.Request("keyid");
                    String userid = Parmsconent.Request("userid") == null ? "" : Parmsconent.Request("userid");
                    
                    String wend = Parmsconent.Request("wend") == null ? "" : Parmsconent.Request("wend");

                    String sql2 = "";
                    if (wend == "1"|| fid=="")
                    {
                       sql2 = "insert into sdoa001 values ('" + FunctionHelp.getRandomStrByTime() + "','" + Esc(tname) + "',null,'" + Esc(keyid) + "','" + Esc(fname) + "','" + Esc(userid) + "','" + now + "')";
                    }
                    else
                    {
                        sql2 = "insert into sdpz027 values ('" + FunctionHelp.getRandomStrByTime() + "','" + Esc(fid) + "','" + Esc(tname) + "','" + now + "','" + Esc(fname) + "',null,'" + Esc(username) + "','" + now + "')";
                    }

                    String projectid = Parmsconent.Request("projectid") == null ? "" : Parmsconent.Request("projectid");
                    // The insert uses the project's connection string, looked up here because this
                    // class keeps none.
                    String con = Extensions.getCon(projectid);

                    DataHelp.ExecuteNonQuery(sql2, con);
                }

                String Cts_fj = data.Substring(page + pagemark.Length, data.Length - page - pagemark.Length);
                // The first chunk removes any file of the same name, so appending starts from
                // empty rather than extending an earlier upload.
                if (index == "1")
                    File.Delete(tPath);
                if (total == "1")
                {
                    upaction(Cts_fj, tPath);
                }
                else
                {
                    upaction(Cts_fj, tPath);
                }
                String popname = Parmsconent.Request("popname") == null ? "content" : Parmsconent.Request("popname");
                // "end" tells the client the upload is complete; otherwise "success" is returned
                // with the echoed index so the client sends the next chunk.
                if (index == total)
                {
                    result = "end";
                }



                String data2 = "{\"statue\":\"" + result + "\",\"index\":\"" + index + "\"}";
                return "{\"url\":\"" + data.Request("htm") + "\",\"popname\":\"" + popname + "\",\"fun\":\"" + data.Request("fun") + "\",\"data\":" + data2 + "}";
            }
            catch
            {
                // Any failure, including a refused path or invalid base64, returns the envelope
                // with status "fail". Here htm and fun are read from the parameter text only.
                String popname = Parmsconent.Request("popname") == null ? "content" : Parmsconent.Request("popname");

                String data2 = "{\"statue\":\"fail\"}";

                return "{\"url\":\"" + Parmsconent.Request("htm") + "\",\"popname\":\"" + popname + "\",\"fun\":\"" + Parmsconent.Request("fun") + "\",\"data\":" + data2 + "}";
            }
        }
        /// <summary>
        /// Returns the text after the first "par=" up to the next '&amp;' or the end, e.g. "2" for
        /// par "b" in "a=1&amp;b=2".
        /// </summary>
        public string request(String data, String par)
        {
            String keyid = par + "=";
            data = data.Substring(data.IndexOf(keyid) + keyid.Length);
            int and = data.IndexOf("&");
            if (and == -1)
                return data;
            else
                return data.Substring(0, and);
        }
        /// <summary>
        /// 判断当前文件编码类型
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <param name="defaultEncoding">默认编码</param>
        /// <returns></returns>
        public static Encoding GetEncoding(FileStream stream, Encoding defaultEncoding)
        {
            // Looks for a byte-order mark in the first two to four bytes and falls back to
            // defaultEncoding when none is found. A stream under two bytes is not read at all.
            Encoding targetEncoding = defaultEncoding;
            if (stream != null && stream.Length >= 2)
            {
                //保存文件流的前4个字节
                byte byte1 = 0;
                byte byte2 = 0;
                byte byte3 = 0;
                byte byte4 = 0;
                //保存当前Seek位置
                long origPos = stream.Seek(0, SeekOrigin.Begin);
                // origPos is the result of seeking to 0, so it is 0, and the restore at the end
                // leaves the stream at its start; downfile reads its first chunk from there.
                stream.Seek(0, SeekOrigin.Begin);

                int nByte = stream.ReadByte();
                byte1 = Convert.ToByte(nByte);
                byte2 = Convert.ToByte(stream.ReadByte());
                if (stream.Length >= 3)
                {
                    byte3 = Convert.ToByte(stream.ReadByte());
                }
                if (stream.Length >= 4)
                {
                    byte4 = Convert.ToByte(stream.ReadByte());
                }

                //根据文件流的前4个字节判断Encoding
                //Unicode {0xFF, 0xFE};
                //BE-Unicode {0xFE, 0xFF};
                //UTF8 {0xEF, 0xBB, 0xBF};
                if (byte1 == 0xFE && byte2 == 0xFF)//UnicodeBe
                {
                    targetEncoding = Encoding.BigEndianUnicode;
                }
                // FF FE followed by a third FF is not taken as little-endian UTF-16.
                if (byte1 == 0xFF && byte2 == 0xFE && byte3 != 0xFF)//Unicode
                {
                    targetEncoding = Encoding.Unicode;
                }
                if (byte1 == 0xEF && byte2 == 0xBB && byte3 == 0xBF)//UTF8
                {
                    targetEncoding = Encoding.UTF8;
                }

                //恢复Seek位置       
                stream.Seek(origPos, SeekOrigin.Begin);
            }

            return targetEncoding;
        }

        /// <summary>
        /// Sends an image in 5000-byte base64 chunks. The file is loaded as a Bitmap and re-saved
        /// in its own format to memory, and chunk index of total is returned. On index 1, total is
        /// computed from the size: 12000 bytes give 12000 / 5000 + 1 = 3. Later calls use the total
        /// the client sends back.
        /// </summary>
        public string downimg(string context)
        {
            String fname = Extensions.Request(context, "fname");

            int index = (int.Parse(Extensions.Request(context, "index") == null ? "1" : Extensions.Request(context, "index")));
            int total = (int.Parse(Extensions.Request(context, "total") == null ? "1" : Extensions.Request(context, "total")));
            int wj = 5000;
            string tPath = FilePath(Application.StartupPath, fname);

            Bitmap dBitmap = new Bitmap(tPath);
            MemoryStream sourceStreamA = new MemoryStream();
            dBitmap.Save(sourceStreamA, dBitmap.RawFormat);
            dBitmap.Dispose();
            // The size limit is checked on the re-saved image, and anything over 10 MB is refused
            // with an error status.
            if (sourceStreamA.Length > 10 * 1024 * 1024)
                return "{\"statue\":\"error\",\"msg\":\"该文件超过10M，不允许下载\"}";
            if (index == 1)
                total = (int)(sourceStreamA.Length / wj) + 1;
            // The last chunk holds the remainder, e.g. 12000 - 5000 * 2 = 2000 bytes.
            if (index == total)
                wj = (int)(sourceStreamA.Length - wj * (total - 1));

            Byte[] buffer = new byte[wj];
            sourceStreamA.Position = 5000L * (index - 1);
            sourceStreamA.Read(buffer, 0, wj);
            sourceStreamA.Close();
            string base64Code = Convert.ToBase64String(buffer);
            return "{\"statue\":\"success\",\"encod\":\"img\",\"fname\":\"" + fname + "\",\"total\":\"" + total + "\",\"index\":\"" + index + "\",\"writedata\":\"" + base64Code + "\"}";

        }
        /// <summary>
        /// Sends a file as 6000-byte base64 chunks of its raw bytes. The first request detects the
        /// encoding and computes total. Later requests must pass total and encod back, since both
        /// are then taken from the request.
        /// </summary>
        public string downfile(string context)
        {
            String fname = Extensions.Request(context, "fname");
            int pnginex = fname.ToLower().IndexOf(".png") + fname.IndexOf(".jpg") + fname.IndexOf(".gif") + fname.IndexOf(".jpeg") + fname.IndexOf(".bmp");
            // With pnginex set to -1, every file, images included, takes the byte-chunk branch.
            pnginex = -1;
            if (pnginex < 0)
            {
                int index = (int.Parse(Extensions.Request(context, "index") == null ? "1" : Extensions.Request(context, "index")));
                int total = (int.Parse(Extensions.Request(context, "total") == null ? "1" : Extensions.Request(context, "total")));
                string tPath = FilePath(Application.StartupPath, fname);
                int wj = 6000;

                FileInfo info = new FileInfo(tPath);//创建一个文件信息类的一个实例对象
                FileStream fs = info.OpenRead();//使用文件信息实例的打开方法将文件打开为文件流

                if (info.Length > 10 * 1024 * 1024)
                {
                    fs.Close();
                    return "{\"statue\":\"error\",\"msg\":\"该文件超过10M，不允许下载\"}";
                }


                Encoding eno;
                string encoding = Extensions.Request(context, "encod") == null ? "" : Extensions.Request(context, "encod");
                if (index == 1)
                {
                    total = (int)(info.Length / wj) + 1;

                    // The detected WebName is returned to the client for later requests. A missing
                    // or unknown name there makes Encoding.GetEncoding throw, which getjson turns
                    // into its parameter-error reply.
                    eno = GetEncoding(fs, Encoding.Default);
                    encoding = eno.WebName;
                }
                else
                {
                    eno = System.Text.Encoding.GetEncoding(encoding);
                }
                // For 13000 bytes, total is 3 and the last chunk is 13000 - 6000 * 2 = 1000 bytes.
                if (index == total)
                    wj = (int)(info.Length - wj * (total - 1));

                if (index > 1)
                {
                    fs.Seek(6000 * (index - 1), SeekOrigin.Begin);
                }
                byte[] buffer = new byte[wj];
                fs.Read(buffer, 0, wj);

                string base64Code = Convert.ToBase64String(buffer);
                fs.Close();
                return "{\"statue\":\"success\",\"encod\":\"" + encoding + "\",\"fname\":\"" + fname + "\",\"total\":\"" + total + "\",\"index\":\"" + index + "\",\"writedata\":\"" + base64Code + "\"}";

            }
            else
            {
                return downimg(context);
            }
        }
        /// <summary>
        /// Works like downfile, except that names containing an image extension go to downimg. Text
        /// files are decoded with the detected encoding, split into 5000-character chunks, and each
        /// chunk is re-encoded as UTF-8 before base64.
        /// </summary>
        public string downfile1(string context)
        {
            String fname = Extensions.Request(context, "fname");
            int pnginex = fname.ToLower().IndexOf(".png") + fname.IndexOf(".jpg") + fname.IndexOf(".gif") + fname.IndexOf(".jpeg") + fname.IndexOf(".bmp");
            if (pnginex < 0)
            {
                int index = (int.Parse(Extensions.Request(context, "index") == null ? "1" : Extensions.Request(context, "index")));
                int total = (int.Parse(Extensions.Request(context, "total") == null ? "1" : Extensions.Request(context, "total")));
                string tPath = FilePath(Application.StartupPath, fname);
                int wj = 5000;

                FileInfo info = new FileInfo(tPath);//创建一个文件信息类的一个实例对象
                FileStream fs = info.OpenRead();//使用文件信息实例的打开方法将文件打开为文件流

                if (info.Length > 10 * 1024 * 1024)
                {
                    fs.Close();
                    return "{\"statue\":\"error\",\"msg\":\"该文件超过10M，不允许下载\"}";
                }


                Encoding eno;
                string encoding = Extensions.Request(context, "encod") == null ? "" : Extensions.Request(context, "encod");
                if (index == 1)
                {
                    eno = GetEncoding(fs, Encoding.Default);
                    encoding = eno.WebName;
                }
                else
                {
                    eno = System.Text.Encoding.GetEncoding(encoding);
                }
                //按字符分块，多字节字符不会被拆开
                BinaryReader br = new BinaryReader(fs, eno);
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                // The whole file is read and decoded on every request, whichever chunk is asked
                // for.
                string text = eno.GetString(br.ReadBytes((int)info.Length));
                if (index == 1)
                    total = text.Length / wj + 1;
                if (index == total)
                    wj = text.Length - wj * (total - 1);

                string stritem = text.Substring(5000 * (index - 1), wj);
                 byte[] bt = System.Text.Encoding.UTF8.GetBytes(stritem);
                string base64Code = Convert.ToBase64String(bt);
            
                
       fs.Close();
                return "{\"statue\":\"success\",\"encod\":\"" + encoding + "\",\"fname\":\"" + fname + "\",\"total\":\"" + total + "\",\"index\":\"" + index + "\",\"writedata\":\"" + base64Code + "\"}";

            }
            else
            {
                return downimg(context);
            }
        }

        /// <summary>
        /// Appends one line to log.txt in the application folder, creating the file when it is
        /// absent.
        /// </summary>
        public static void WriteErorrLog(string str)
        {
            StreamWriter sw = new StreamWriter(Application.StartupPath + "\\log.txt", true);
            sw.WriteLine(str);
            sw.Close();

        }

        /// <summary>
        /// Routes a request to a handler chosen by the text between "url=" and ".ashx", so
        /// "url=check.ashx&amp;btntype=getTreeList" selects check. Each handler gets a new instance
        /// and the whole request text.
        /// </summary>
        public String getjson(String data)
        {
            try
            {
                int start = data.IndexOf("url=");
                int end = data.IndexOf(".ashx");
                string obj = data.Substring(start + 4, end - start - 4);
                string json = "";

                switch (obj)
                {
                    case "Add":
                        {
                            Add c = new Add();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "autocode":
                        {
                            autocode c = new autocode();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "baseinfo":
                        {
                            baseinfo c = new baseinfo();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "check":
                        {
                            check c = new check();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "Del":
                        {
                            Del c = new Del();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "detail":
                        {
                            detail c = new detail();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "Edit":
                        {
                            Edit c = new Edit();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "fujian":
                        {
                            fujian c = new fujian();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "getData":
                        {
                            getData c = new getData();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "getpow":
                        {
                            getpow c = new getpow();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "goods":
                        {
                            goods c = new goods();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "jqurysel":
                        {
                            jqurysel c = new jqurysel();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "list":
                        {
                            // "list" and "TreeList" both go to detailList, while "update" goes to
                            // Add and "mod" to RequestHandler.
                            detailList c = new detailList();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "listAdd":
                        {
                            listAdd c = new listAdd();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "maillist":
                        {
                            maillist c = new maillist();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "mod":
                        {
                            RequestHandler c = new RequestHandler();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "OaRequestHandler":
                        {
                            OaRequestHandler c = new OaRequestHandler();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "oaflow":
                        {
                            oaflow c = new oaflow();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "TreeList":
                        {
                            detailList c = new detailList();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "update":
                        {
                            Add c = new Add();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "userlist":
                        {
                            userlist c = new userlist();
                            json = c.ProcessRequest(data);
                            break;
                        }
                    case "warnming":
                        {
                            warnming c = new warnming();
                            json = c.ProcessRequest(data);
                            break;
                        }

                    case "down":
                        {
                            // "down" is served in this class by downfile rather than by a handler
                            // class.
                            json = downfile(data);
                            break;
                        }
                    default:
                        {
                            json = "\"无效参数\"";
                            break;
                        }

                }

                string popname = Extensions.Request(data, "popname") == null ? "content" : Extensions.Request(data, "popname");

                // json is inserted unquoted, so each handler must return valid JSON, which is why
                // handlers wrap plain messages in quotes. popname defaults to "content".
                return "{\"url\":\"" + Extensions.Request(data, "htm") + "\",\"popname\":\"" + popname + "\",\"fun\":\"" + Extensions.Request(data, "fun") + "\",\"data\":" + json + "}";
            }
            catch (Exception)
            {

                // Any exception, including a request without "url=" or ".ashx", yields a fixed
                // error envelope whose data reports a parameter error.
                return "{\"url\":\"stere\",\"popname\":\"errmsg\",\"fun\":\"alrtdata\",\"data\":\"参数错误\"}";
            }

        }


    }
}
