/*
 * Resolves a project's connection string from projects.xml beside the executable, caching the
 * file's XML text in a static field. It also adds a Request extension that reads one value from an
 * "a=1&b=2" style string.
 */
using System;
using System.Windows.Forms;
namespace appserver
{
   public static  class Extensions
   {
       public static string getprojectsxml()
       {
           System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
           try
           {
               string filepath = System.Windows.Forms.Application.StartupPath + "\\projects.xml";
               xdoc.Load(filepath);
               projectsxml = xdoc.InnerXml;
               return projectsxml;
           }
           catch (Exception e)
           {
               FunctionHelp.WriteErorrLog(e);
               projectsxml = "";
               return "";

           }
       }
       public static string projectsxml = "";
       public static string getCon(string id)
       {
           // The file is read once and only re-read while the cache is empty, which includes after
           // a failed load.
           if(projectsxml=="")
           {
               getprojectsxml();
           }
           System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
           string con = "";
           try
           {
               xdoc.InnerXml = projectsxml;
               // The text "null" counts as no id.
               if(id=="null")
               {
                   id="";
               }
               // Without an id, the first NewPage node's connStr is used.
               if (id == "")
               {
                   con = xdoc.SelectSingleNode("//NewPage").SelectSingleNode("connStr").InnerText;
               }
               else
               {
                   System.Xml.XmlNodeList ns = xdoc.SelectNodes("//NewPage");
                   if (ns != null)
                   {
                       foreach (System.Xml.XmlNode n1 in ns)
                       {
                           // Nodes without an ID child are skipped; if no node matches, the result
                           // is "".
                           if (id == n1.SelectSingleNode("ID")?.InnerText)
                           {
                               con = n1.SelectSingleNode("connStr").InnerText;
                               break;
                           }
                       }
                   }
               }
           }
           catch (Exception e)
           {
               con = "";
           }
           // Local-server strings have the literal user/empty-password pair swapped for integrated
           // security.
           if (con.IndexOf("server=(local)") > -1)
           {
               con = con.Replace("UID=sa;PWD=;", "integrated security=SSPI;");
           }
           return con;
       }
       /// <summary>
       /// Returns the raw text after "par=" up to the next '&amp;', or null when the key is absent,
       /// with no URL decoding. A key counts only at the start of the string or right after
       /// '&amp;', so "id" does not match inside "formid=".
       /// </summary>
       public static string Request(this string data, string par)
       {
           string key = "&"+par+"=";
           int i = 0;
           if (data.IndexOf(par + "=") == 0)
           {
               key = par + "=";
           }
           else
           {
               i = data.IndexOf(key);
           }
           if (i == -1)
           {
               return null;
           }
           data = data.Substring(i + key.Length);
           int z = data.IndexOf("&");
           if (z == -1)
           {
               return data;
           }
           else
           {
               return data.Substring(0, z);
           }
       }
   }
}
