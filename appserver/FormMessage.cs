/*
 * Loads the configuration of one data-entry form from configuration tables keyed by a form code.
 * It uses that configuration to read and save a master table and an optional detail table through
 * SqlDataAdapter objects, whose insert, update and delete commands are stored procedures described
 * in the configuration. The constructor calls InitData, which fills the settings, field list,
 * control list, stored-procedure parameter rows and permission flags. InitSP and
 * InitDetailSqlCommand build the write commands, and GetDTMaster and GetDTDetail build filtered
 * selects that fill DTMaster and DTDetail. DTMasterUpdate or DTMasterUpdateUnCheck then write both
 * tables back inside one transaction on the shared SqlConn. The RunSql family runs separate
 * queries on new connections for configuration, permission and setting lookups.
 */
namespace appserver
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Timers;

    /// <summary>
    /// One instance holds the state of a single form: its settings, the loaded master and detail
    /// tables, the adapters and commands bound to SqlConn, and the permission flags. Reads and
    /// writes close SqlConn again when they finish.
    /// </summary>
    public class FormMessage
    {
        public string AutoCodeField = "";
        public string AutoCodeRule = "";
        public string AutoSelectDetailField = "";
        public string CheckDateField = "";
        public string CheckField = "";
        public string CheckManField = "";
        public string ClientSearchField = "";
        public string CreateDateField = "";
        public string CreateManField = "";
        public string DateSearchField = "";
        public string DefaultDepotField = "";
        public string DefaultCustomerField = "";
        public string DefaultUserField = "";
        public string DetailCodeFiltrate = "";
        public string DetailComputer = "";
        /// <summary>
        /// Detail stored-procedure names read by InitMessage and turned into commands by
        /// InitDetailSqlCommand; an empty name leaves that command unset.
        /// </summary>
        private string DetailDeleteName = "";
        public string DetailGridFiltrate = "";
        private string DetailInsertName = "";
        public string DetailKeyField = "";
        public string DetailOrderString = "";
        public string DetailSearchFiltrate = "";
        public string DetailSqlString = "";
        public string DetailTableName = "";
        private string DetailUpdateName = "";
        public string DetailWhereString = "";
        public string DetailTabMessage = "";
        /// <summary>
        /// Chooses which rows GetDTMaster returns when DeleteFieldStr is set: 0 keeps rows whose
        /// flag column is 0 or null, and any other value keeps rows where it is 1, counting null as
        /// 0.
        /// </summary>
        public int DeleteState = 0;
        public string DeleteFieldStr = "";
        public int EditFormDetailGridHeight;
        /// <summary>
        /// These default sizes are replaced by InitMessage whenever InitData receives a result, and
        /// they become 0 if the configuration row is missing or holds no number.
        /// </summary>
        public int EditFormHeight = 800;
        public int EditFormType;
        public int EditFormWidth = 600;
        public string ExpressFietrate = "";
        public List<string> FieldName;
        public List<string> FieldText;
        public string FormCode = "";
        public string FormName = "";
        public string GridKey = "";
        /// <summary>
        /// Set once in the constructor: true when a detail query exists and either a detail table
        /// name is set or ListFormType is 7. RefreshData does not recompute it, and all detail
        /// reading and writing is skipped while it is false.
        /// </summary>
        private readonly bool HaveDetail;
        /// <summary>
        /// Keeps the constructor flag so that RefreshData rebuilds the master write commands only
        /// when the constructor built them.
        /// </summary>
        private readonly bool HaveStorageProcess;
        public string KeyField = "";
        public int ListFormHeight = 800;
        public int ListFormTreeWidth;
        public int ListFormType;
        public string ListFormTreeCode = "";
        public int ListFormWidth = 600;
        public string MasterAndDetailLinkField = "";
        /// <summary>
        /// Each non-empty master filter, this one and the ones below, is wrapped in parentheses and
        /// ANDed into the where clause by GetDTMaster.
        /// </summary>
        public string MasterCodeFiltrate = "";
        public string MasterComputer = "";
        public string MasterDeleteName = "";
        public string MasterFormFiltrate = "";
        public string MasterGridFiltrate = "";
        private string MasterInsertName = "";
        public string MasterOrderString = "";
        public string MasterSearchFiltrate = "";
        public string MasterSqlString = "";
        public string MasterTableName = "";
        private string MasterUpdateName = "";
        public string MasterWhereString = "";
        /// <summary>
        /// Holds the group-by text with its " group by " prefix already added by InitMessage, or ""
        /// when none is configured.
        /// </summary>
        public string MasterGroupBy = "";
        public DataTable OATable;
        public string OAMasterID = "";
        public string OAMasterName = "";
        public bool OAMasterCanReStart = false;
        public bool OAMasterEditDefaultReStart = false;
        public int OAType = 0;
        /// <summary>
        /// Permission flags: 1 grants and 0 denies. InitData sets them from the user's permission
        /// rows or grants fixed sets for some users and forms.
        /// </summary>
        public int Popedom_Add;
        public int Popedom_Check;
        public int Popedom_UnCheck;
        public int Popedom_Del;
        public int Popedom_Edit;
        public int Popedom_Read;
        public int Popedom_Print;
        public int Popedom_Oa;
        public string QueryFormWhereString = "";
        public int QueryFormType;
        public string SearchFieldOne = "";
        /// <summary>
        /// The adapters keep their commands between calls, so write commands are built once and
        /// replaced only when the adapter itself is recreated.
        /// </summary>
        private SqlDataAdapter SDADetail;
        private SqlDataAdapter SDAMaster;
        private SqlCommand DetailDelete;
        private SqlCommand DetailInsert;
        private SqlCommand DetailSelect;
        private SqlCommand DetailUpdate;
        private SqlCommand MasterDelete;
        private SqlCommand MasterInsert;
        private SqlCommand MasterSelect;
        private SqlCommand MasterUpdate;
        /// <summary>
        /// Interval in milliseconds given to the TimeOut timer in the constructor; changing it
        /// afterwards does not change the timer.
        /// </summary>
        public int SqlTimeOut = 7000;
        public int State;
        public string TabPageMessage = "";
        public string TreeCode = "";
        public string TreeLinkField = "";
        public string GoFormString = "";
        public List<string> FieldHappenCode;
        public List<string> FieldHappenFilter;
        public List<string> FieldHappenIDName;
        public List<string> FieldHappenName;
        /// <summary>
        /// A single static generator serves every instance; separate Random objects created close
        /// together can yield the same sequence.
        /// </summary>
        private static readonly Random m_rnd = new Random();
        public DataTable DTControls;
        public DataTable DTDetail;
        public DataTable DTField;
        /// <summary>
        /// Three parallel lists built by InitCBBChange. Entry i gives a field name, the position of
        /// an option within that field's comma-separated list, and the option text.
        /// </summary>
        public List<int> CbbFieldIndex;
        public List<string> CbbFieldName;
        public List<string> CbbFieldText;
        public DataTable DTStorageProcess;
        public DataTable DTMaster;
        public DataTable DTTree;
        /// <summary>
        /// The form's configuration row. When no row matches the form code it is a blank row of the
        /// same table, so every setting reads as empty or 0.
        /// </summary>
        private DataRow DRMessage;
        public DataRow LockDetail;
        /// <summary>
        /// The master row whose check columns DTMasterUpdateUnCheck clears and then sets again;
        /// when null, that step is skipped.
        /// </summary>
        public DataRow LockMaster;
        public Global1 global = new Global1();
        /// <summary>
        /// Shared by the master and detail adapters and by every command from SetSPCommand, so a
        /// transaction begun on it can be given to all of them.
        /// </summary>
        private readonly SqlConnection SqlConn = new SqlConnection();
        /// <summary>
        /// Enabled before database work and stopped after it on each path.
        /// </summary>
        private readonly System.Timers.Timer TimeOut = new System.Timers.Timer();
        /// <summary>
        /// The code passed to the constructor; RefreshData reloads by this value rather than by the
        /// FormCode read from configuration.
        /// </summary>
        private readonly string vFormCode = "";

        /// <summary>
        /// Order matters. InitData must run first because HaveDetail, InitSP and GetDTMaster all
        /// read settings it loads. InitSP runs before GetDTMaster so that GetDTMaster keeps the
        /// adapter carrying the stored-procedure commands instead of replacing it.
        /// </summary>
        public FormMessage(Global1 SystemGlobal, string TheFormCode, bool GetMaster, bool GetStorageProcess)
        {
            this.TimeOut.Interval = this.SqlTimeOut;
            this.global = SystemGlobal;
            this.vFormCode = TheFormCode;
            this.HaveStorageProcess = GetStorageProcess;
            this.InitData(TheFormCode);
            // Example: a detail query with an empty detail table name still counts as having
            // detail when ListFormType is 7.
            if ((this.DetailSqlString != "") && ((this.DetailTableName != "") || (this.ListFormType == 7)))
            {
                this.HaveDetail = true;
            }
            else
            {
                this.HaveDetail = false;
            }
            if (GetStorageProcess)
            {
                this.InitSP();
            }
            if (GetMaster)
            {
                this.GetDTMaster();
            }
            // List type 1 always loads the master table, even when GetMaster is false; types 2 and
            // 5, and every other type, add nothing here.
            switch (this.ListFormType)
            {
                case 1:
                    if (!GetMaster)
                    {
                        this.GetDTMaster();
                    }
                    break;

                case 2:
                case 5:
                    break;
            }
        }

        /// <summary>
        /// Copies each configuration column of DRMessage into its field through FormatToString or
        /// FormatToInt, so DBNull becomes "" and a non-numeric size becomes 0. DRMessage must be
        /// set first, which InitData does before calling this.
        /// </summary>
        public void InitMessage()
        {
            this.MasterInsertName = this.FormatToString(this.DRMessage["pz00109"]);
            this.MasterUpdateName = this.FormatToString(this.DRMessage["pz00110"]);
            this.MasterDeleteName = this.FormatToString(this.DRMessage["pz00111"]);
            this.DetailInsertName = this.FormatToString(this.DRMessage["pz00117"]);
            this.DetailUpdateName = this.FormatToString(this.DRMessage["pz00118"]);
            this.DetailDeleteName = this.FormatToString(this.DRMessage["pz00119"]);
            this.DetailSqlString = this.FormatToString(this.DRMessage["pz00120"]);
            this.MasterSqlString = this.FormatToString(this.DRMessage["pz00104"]);
            this.MasterWhereString = this.FormatToString(this.DRMessage["pz00105"]);
            this.DetailWhereString = this.FormatToString(this.DRMessage["pz00121"]);
            this.MasterOrderString = this.FormatToString(this.DRMessage["pz00123"]);
            this.DetailOrderString = this.FormatToString(this.DRMessage["pz00124"]);
            this.FormCode = this.FormatToString(this.DRMessage["pz00102"]);
            this.FormName = this.FormatToString(this.DRMessage["pz00103"]);
            this.ListFormType = this.FormatToInt(this.DRMessage["pz00113"]);
            this.EditFormType = this.FormatToInt(this.DRMessage["pz00129"]);
            this.QueryFormType = this.FormatToInt(this.DRMessage["pz00125"]);
            this.CheckField = this.FormatToString(this.DRMessage["pz00127"]);
            this.CheckManField = this.FormatToString(this.DRMessage["pz00128"]);
            this.CheckDateField = this.FormatToString(this.DRMessage["pz00140"]);
            this.MasterTableName = this.FormatToString(this.DRMessage["pz00112"]);
            this.DetailTableName = this.FormatToString(this.DRMessage["pz00122"]);
            // TreeCode, set further down, reads the same column as ListFormTreeCode, so the two
            // always hold the same text after this runs.
            this.ListFormTreeCode = this.FormatToString(this.DRMessage["pz00141"]);
            this.ListFormWidth = this.FormatToInt(this.DRMessage["pz00130"]);
            this.ListFormHeight = this.FormatToInt(this.DRMessage["pz00131"]);
            this.EditFormWidth = this.FormatToInt(this.DRMessage["pz00132"]);
            this.EditFormHeight = this.FormatToInt(this.DRMessage["pz00133"]);
            this.DateSearchField = this.FormatToString(this.DRMessage["pz00134"]);
            this.ClientSearchField = this.FormatToString(this.DRMessage["pz00135"]);
            this.SearchFieldOne = this.FormatToString(this.DRMessage["pz00136"]);
            this.ListFormTreeWidth = this.FormatToInt(this.DRMessage["pz00143"]);
            this.EditFormDetailGridHeight = this.FormatToInt(this.DRMessage["pz00142"]);
            this.AutoCodeField = this.FormatToString(this.DRMessage["pz00137"]);
            this.MasterComputer = this.FormatToString(this.DRMessage["pz00138"]);
            this.DetailComputer = this.FormatToString(this.DRMessage["pz00139"]);
            this.TreeCode = this.FormatToString(this.DRMessage["pz00141"]);
            this.TreeLinkField = this.FormatToString(this.DRMessage["pz00144"]);
            this.CreateManField = this.FormatToString(this.DRMessage["pz00145"]);
            this.CreateDateField = this.FormatToString(this.DRMessage["pz00146"]);
            this.KeyField = this.FormatToString(this.DRMessage["pz00147"]);
            this.DetailKeyField = this.FormatToString(this.DRMessage["pz00148"]);
            this.MasterAndDetailLinkField = this.FormatToString(this.DRMessage["pz00149"]);
            this.DefaultUserField = this.FormatToString(this.DRMessage["pz00150"]);
            this.DefaultDepotField = this.FormatToString(this.DRMessage["pz00151"]);
            this.TabPageMessage = this.FormatToString(this.DRMessage["pz00153"]);
            this.AutoSelectDetailField = this.FormatToString(this.DRMessage["pz00154"]);
            this.ExpressFietrate = this.FormatToString(this.DRMessage["pz00155"]);
            this.GoFormString = this.FormatToString(this.DRMessage["pz00157"]);
            this.DeleteFieldStr = this.FormatToString(this.DRMessage["pz00156"]);
            this.DetailTabMessage = this.FormatToString(this.DRMessage["pz00159"]);
            this.MasterGroupBy = this.FormatToString(this.DRMessage["pz00160"]);
            // Example: a stored value of a,b becomes " group by a,b", which GetDTMaster places
            // between the where and order by clauses.
            if (this.MasterGroupBy != "")
                this.MasterGroupBy = " group by "+ this.MasterGroupBy;
            this.DefaultCustomerField = this.FormatToString(this.DRMessage["pz00152"]);
        }

        private void TimeOut_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The ConnectType argument does not change the result. Every caller gets the global
        /// connection string, and an empty one makes the caller stop without querying.
        /// </summary>
        public string GetConnectString(string ConnectType)
        {
            return this.global.ConnectionString;
        }
        /// <summary>
        /// Reloads configuration and permissions, and rebuilds the master write commands when the
        /// constructor built them. HaveDetail and the loaded tables keep their values until
        /// GetDTMaster or GetDTDetail runs again.
        /// </summary>
        public void RefreshData()
        {
            this.InitData(this.vFormCode);
            if (this.HaveStorageProcess)
            {
                this.InitSP();
            }
        }

        /// <summary>
        /// Builds a select from MasterSqlString plus the combined filters, group by and order by,
        /// fills a new DTMaster from it, and keys the table on KeyField. whereStr is extra where
        /// text: for forms whose code contains 02505 it is ANDed to the built clause, and for all
        /// others it replaces the built clause entirely.
        /// </summary>
        public void GetDTMaster(string whereStr)
        {
            // With no master query configured nothing is read, and DTMaster keeps its previous
            // value.
            if (this.MasterSqlString == "")
            {
                return;
            }
            string whereString = "";
            string orderString = "";
            // Each filter is appended as "and (filter) "; the leading "and" of the first one is
            // stripped further down.
            if (this.MasterFormFiltrate != "")
            {
                whereString = whereString + "and (" + this.MasterFormFiltrate + ") ";
            }
            if (this.MasterWhereString != "")
            {
                whereString = whereString + "and (" + this.MasterWhereString + ") ";
            }
            if (this.MasterGridFiltrate != "")
            {
                whereString = whereString + "and (" + this.MasterGridFiltrate + ") ";
            }
            if (this.MasterSearchFiltrate != "")
            {
                whereString = whereString + "and (" + this.MasterSearchFiltrate + ") ";
            }
            if (this.MasterCodeFiltrate != "")
            {
                whereString = whereString + "and (" + this.MasterCodeFiltrate + ") ";
            }
            if (this.QueryFormWhereString != "")
            {
                whereString = whereString + "and (" + this.QueryFormWhereString + ") ";
            }
            // Example with DeleteFieldStr f: DeleteState 0 adds "and (f=0 or f is null) ", and any
            // other value adds "and (isnull(f,0)=1 ) ".
            if (!this.DeleteFieldStr.Equals(""))
            {
                if (this.DeleteState == 0)
                {
                    whereString = whereString + "and (" + this.DeleteFieldStr + "=0 or " + this.DeleteFieldStr + " is null) ";
                }
                else
                {
                    whereString = whereString + "and (isnull(" + this.DeleteFieldStr + ",0)=1 ) ";
                }
            }
            // TrimStart removes the leading run of the characters a, n and d, turning "and (x) and
            // (y) " into " (x) and (y) ". The run ends at the space after the first "and".
            whereString = whereString.TrimStart('a', 'n', 'd');
            if (whereString != "")
            {
                whereString = " where " + whereString;
            }
            // Example: with a built clause of " where  (x) " and whereStr y=1, a form code
            // containing 02505 gives " where  (x)  and y=1", and any other form gives " where
            // y=1".
            if (whereStr != "")
            {
                if (this.FormCode.IndexOf("02505") >= 0)
                {
                    if (whereString == "")
                        whereString = " where 1=1 ";
                    whereString = whereString + " and " + whereStr;
                }
                else
                    whereString = " where " + whereStr;
            }

            if (this.MasterOrderString != "")
            {
                orderString = " order by " + this.MasterOrderString;
            }
            this.MasterSelect = new SqlCommand(this.MasterSqlString + whereString + this.MasterGroupBy + orderString);
            // A CommandTimeout of 0 lets the select run without a time limit.
            this.MasterSelect.CommandTimeout = 0;
            // The adapter is created only when missing, so insert, update and delete commands
            // already attached by InitSP stay in place.
            if (this.SDAMaster == null)
            {
                this.SDAMaster = new SqlDataAdapter();
            }
            this.SDAMaster.SelectCommand = this.MasterSelect;
            
            try
            {
                this.MasterSelect.Connection = this.SqlConn;
                // The connection is opened only when closed. An empty connection string returns
                // early, and the finally block still closes the connection.
                if (this.SqlConn.State.ToString() == "Closed")
                {
                    this.TimeOut.Enabled = true;
                    this.TimeOut.Start();
                    this.SqlConn.ConnectionString = this.GetConnectString("GetMaster");
                    if (this.SqlConn.ConnectionString == "")
                    {
                        return;
                    }
                    this.global.OpenSql(this.SqlConn);
                }
                this.DTMaster = new DataTable();
                // A failed fill is tried once more with the same command. A SqlException from the
                // second try goes to the outer handler.
                try
                {
                    this.SDAMaster.Fill(this.DTMaster);
                }
                catch
                {
                    this.SDAMaster.Fill(this.DTMaster);
                }
                // Any failure while setting the key is ignored and leaves DTMaster without a
                // primary key.
                try
                {
                    if (this.DTMaster.Columns.Count > 0)
                        this.DTMaster.PrimaryKey = new DataColumn[] { this.DTMaster.Columns[this.KeyField] };
                }
                catch
                {
                }
            }
            catch (SqlException exception)
            {
                // For SqlException numbers 10054 and 2 the connection is reopened and the fill
                // tried up to twice more, with any further error swallowed. Every other
                // SqlException is rethrown once the finally block has closed the connection.
                if ((exception.Number == 10054) || (exception.Number == 2))
                {
                    try
                    {
                        this.global.OpenSql(this.SqlConn);
                        try
                        {
                            this.SDAMaster.Fill(this.DTMaster);
                        }
                        catch
                        {
                            this.SDAMaster.Fill(this.DTMaster);
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                this.TimeOut.Enabled = false;
                this.TimeOut.Stop();
                this.SqlConn.Close();
            }
        }

        /// <summary>
        /// Loads the master table with no extra where text.
        /// </summary>
        public void GetDTMaster()
        {
            this.GetDTMaster("");
        }

        /// <summary>
        /// Draws from 0x30 up to 0x79, since Next excludes its upper bound, and redraws values in
        /// 0x3A-0x40 and 0x5B-0x60. The result is a digit 0-9, an uppercase letter A-Z or a
        /// lowercase letter a-y.
        /// </summary>
        private static char getRandomChar()
        {
            int num = m_rnd.Next(0x30, 0x7a);
            while (!((num <= 0x39) || (num >= 0x41)) || ((num > 0x5a) && (num < 0x61)))
            {
                num = m_rnd.Next(0x30, 0x7a);
            }
            return (char)num;
        }

        /// <summary>
        /// A length of exactly 40 returns Guid.NewGuid() in its default hyphenated 36-character
        /// form. Any other length builds that many characters from getRandomChar; 0 gives an empty
        /// string, and a negative length throws from the StringBuilder constructor.
        /// </summary>
        public static string getRandomString(int length)
        {
            if (length == 40)
            {
                return Guid.NewGuid().ToString();
            }
            StringBuilder builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(getRandomChar());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes DTDetail and then DTMaster through their adapters inside one transaction on
        /// SqlConn, and returns true on commit. The master select, insert, update and delete
        /// commands must all exist, which needs GetDTMaster and InitSP with all three procedure
        /// names configured, because each one is given the transaction here.
        /// </summary>
        public bool DTMasterUpdate()
        {
            List<bool> list = new List<bool>();
            SqlTransaction transaction = null;
            DataTable theDetailOld = null;
            int index;
            try
            {
                // The shared connection is closed and opened again so that BeginTransaction runs
                // on a newly opened connection.
                if (this.SqlConn.State.ToString() != "Closed")
                {
                    this.SqlConn.Close();
                }
                this.TimeOut.Enabled = true;
                this.TimeOut.Start();
                this.SqlConn.ConnectionString = this.GetConnectString("UpdateMaster");
                if (this.SqlConn.ConnectionString == "")
                {
                    return false;
                }
                this.global.OpenSql(this.SqlConn);

                transaction = this.SqlConn.BeginTransaction();
                this.MasterSelect.Transaction = transaction;
                this.MasterUpdate.Transaction = transaction;
                this.MasterInsert.Transaction = transaction;
                this.MasterDelete.Transaction = transaction;

                if (this.HaveDetail && (this.DTDetail != null))
                {
                    // The copy keeps the in-memory detail rows, with their row states, so they can
                    // be put back after a failed save.
                    theDetailOld = this.DTDetail.Copy();
                    for (index = 0; index < this.DTDetail.Rows.Count; index++)
                    {
                        if (this.DTDetail.Rows[index].RowState.ToString().ToUpper() == "ADDED")
                        {
                            list.Add(true);
                        }
                        else
                        {
                            list.Add(false);
                        }
                    }
                    // Detail commands are built or reused and then given the same transaction.
                    // DetailSelect must already exist from GetDTDetail.
                    this.InitDetailSqlCommand();
                    this.DetailInsert.Transaction = transaction;
                    this.DetailSelect.Transaction = transaction;
                    this.DetailUpdate.Transaction = transaction;
                    this.DetailDelete.Transaction = transaction;
                    // DTDetailUpdate returns false on a SqlException. The transaction is then
                    // rolled back and the copy restored without its new rows. Example: three
                    // copied rows with the second in Added state leave two rows. The index steps
                    // back after each removal so that the row sliding into the freed slot is still
                    // checked.
                    if (!this.DTDetailUpdate())
                    {
                        transaction.Rollback();
                        if (theDetailOld != null)
                        {
                            this.DTDetail = theDetailOld.Copy();
                            if (this.DTDetail != null)
                            {
                                for (index = 0; index < this.DTDetail.Rows.Count; index++)
                                {
                                    if (this.DTDetail.Rows[index].RowState.ToString().ToUpper() == "ADDED")
                                    {
                                        this.DTDetail.Rows.RemoveAt(index);
                                        index--;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }
                // The master rows are written after the detail rows, and both are committed
                // together.
                this.SDAMaster.Update(this.DTMaster);
                transaction.Commit();
            }
            catch (SqlException exception)
            {
                // For SqlException numbers 10054 and 2, only the master update is retried after
                // reopening the connection. If that retry succeeds, the method returns true and
                // the rollback below is skipped.
                bool retried = false;
                if ((exception.Number == 10054) || (exception.Number == 2))
                {
                    try
                    {
                        this.global.OpenSql(this.SqlConn);
                        this.SDAMaster.Update(this.DTMaster);
                        retried = true;
                    }
                    catch
                    {
                    }
                }
                // Otherwise the transaction is rolled back, when one was begun, and the detail
                // copy is restored as above, dropping rows in Added state.
                if (!retried)
                {
                    if (transaction != null)
                        transaction.Rollback();
                    if (theDetailOld != null)
                    {
                        this.DTDetail = theDetailOld.Copy();
                        if (this.DTDetail != null)
                        {
                            for (index = 0; index < this.DTDetail.Rows.Count; index++)
                            {
                                if (this.DTDetail.Rows[index].RowState.ToString().ToUpper() == "ADDED")
                                {
                                    this.DTDetail.Rows.RemoveAt(index);
                                    index--;
                                }
                            }
                        }
                    }
                    return false;
                }
            }
            finally
            {
                // The connection is closed on every path, including the early return when the
                // connection string is empty.
                this.TimeOut.Enabled = false;
                this.TimeOut.Stop();
                this.SqlConn.Close();
            }
            return true;
        }

        /// <summary>
        /// Saves like DTMasterUpdate but handles LockMaster's check columns, all in one
        /// transaction. When that row is checked (CheckField equals "1"), the stored row is first
        /// written with its check column set to 0 and LockMaster's three check columns are cleared.
        /// The detail and master tables are then saved, and LockMaster is marked checked again and
        /// saved once more.
        /// </summary>
        public bool DTMasterUpdateUnCheck()
        {
            SqlTransaction transaction = null;
            DataTable theDetailOld = null;
            int index;
            try
            {
                string updateCheck = "0";
                string updateCheckMan = "";
                string updateCheckDate = "";
                DataTable tempTable;
                if (this.SqlConn.State.ToString() != "Closed")
                {
                    this.SqlConn.Close();
                }
                this.TimeOut.Enabled = true;
                this.TimeOut.Start();
                this.SqlConn.ConnectionString = this.GetConnectString("UpdateMaster");
                if (this.SqlConn.ConnectionString == "")
                {
                    return false;
                }
                this.global.OpenSql(this.SqlConn);
                transaction = this.SqlConn.BeginTransaction();
                this.MasterSelect.Transaction = transaction;
                this.MasterUpdate.Transaction = transaction;
                this.MasterInsert.Transaction = transaction;
                this.MasterDelete.Transaction = transaction;

                if ((this.LockMaster != null) && (this.LockMaster.RowState.ToString().ToUpper() != "DELETED"))
                {
                    if (((this.LockMaster != null) && (this.CheckField != "")) && (this.FormatToString(this.LockMaster[this.CheckField]) == "1"))
                    {
                        updateCheck = this.FormatToString(this.LockMaster[this.CheckField]);
                        updateCheckMan = this.FormatToString(this.LockMaster[this.CheckManField]);
                        updateCheckDate = this.FormatToString(this.LockMaster[this.CheckDateField]);
                        // The stored copy is fetched by key through RunSql on its own connection.
                        // Changing its check cell marks the fetched row Modified, so
                        // SDAMaster.Update sends it through the update procedure on SqlConn within
                        // the transaction. Example: a key of it's is quoted as 'it''s'.
                        tempTable = this.RunSql(this.MasterSqlString + " where " + this.KeyField + " = '" + SqlLiteral(this.FormatToString(this.LockMaster[this.KeyField])) + "'");
                        if (tempTable.Rows.Count > 0)
                        {
                            tempTable.Rows[0][this.CheckField] = "0";
                            this.SDAMaster.Update(tempTable);
                        }
                        this.LockMaster[this.CheckField] = "0";
                        this.LockMaster[this.CheckManField] = "";
                        this.LockMaster[this.CheckDateField] = "";
                    }
                }

                if (this.HaveDetail && (this.DTDetail != null))
                {
                    theDetailOld = this.DTDetail.Copy();
                    this.InitDetailSqlCommand();
                    this.DetailInsert.Transaction = transaction;
                    this.DetailSelect.Transaction = transaction;
                    this.DetailUpdate.Transaction = transaction;
                    this.DetailDelete.Transaction = transaction;
                    // The detail result is ignored here, so a failed detail save does not stop the
                    // master save.
                    this.DTDetailUpdate();
                }
                this.SDAMaster.Update(this.DTMaster);
                if ((this.LockMaster != null) && (this.LockMaster.RowState.ToString().ToUpper() != "DELETED"))
                {
                    // The value on entry is not tested here. With CheckField set, any non-deleted
                    // LockMaster ends up checked by global.UserID with today's date in yyyy-MM-dd
                    // form.
                    if ((this.LockMaster != null) && (this.CheckField != ""))
                    {
                        this.LockMaster[this.CheckField] = "1";
                        this.LockMaster[this.CheckManField] = this.global.UserID;
                        this.LockMaster[this.CheckDateField] = DateTime.Now.ToString("yyyy-MM-dd");
                        // The inner finally only stops the timer; the connection stays open for
                        // Commit, and a SqlException here reaches the outer handler.
                        try
                        {
                            this.SDAMaster.Update(this.DTMaster);
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                        finally
                        {
                            this.TimeOut.Enabled = false;
                            this.TimeOut.Stop();
                        }
                    }
                }
                transaction.Commit();
            }
            catch (SqlException exception)
            {
                // Same recovery as DTMasterUpdate: for SqlException numbers 10054 and 2 only the
                // master update is retried, and on any other failure the transaction is rolled
                // back and the detail copy restored without rows in Added state.
                bool retried = false;
                if ((exception.Number == 10054) || (exception.Number == 2))
                {
                    try
                    {
                        this.global.OpenSql(this.SqlConn);
                        this.SDAMaster.Update(this.DTMaster);
                        retried = true;
                    }
                    catch
                    {
                    }
                }
                if (!retried)
                {
                    if (transaction != null)
                        transaction.Rollback();
                    if (theDetailOld != null)
                    {
                        this.DTDetail = theDetailOld.Copy();
                        if (this.DTDetail != null)
                        {
                            for (index = 0; index < this.DTDetail.Rows.Count; index++)
                            {
                                if (this.DTDetail.Rows[index].RowState.ToString().ToUpper() == "ADDED")
                                {
                                    this.DTDetail.Rows.RemoveAt(index);
                                    index--;
                                }
                            }
                        }
                    }
                    return false;
                }
            }
            finally
            {
                this.TimeOut.Enabled = false;
                this.TimeOut.Stop();
                this.SqlConn.Close();
            }
            return true;
        }

        /// <summary>
        /// Builds each detail write command from the stored-procedure parameter rows, but only when
        /// its name is configured and the adapter has no such command yet. Later calls reuse the
        /// commands already built. A null from SetSPCommand leaves the slot empty, so the next call
        /// tries again.
        /// </summary>
        private void InitDetailSqlCommand()
        {
            if (this.HaveDetail && !(this.DetailSqlString == ""))
            {
                if (this.SDADetail == null)
                {
                    this.SDADetail = new SqlDataAdapter();
                }
                if ((this.DetailInsertName != "") && (this.SDADetail.InsertCommand == null))
                {
                    this.DetailInsert = this.SetSPCommand(this.DetailInsertName);
                    this.SDADetail.InsertCommand = this.DetailInsert;
                }
                if ((this.DetailUpdateName != "") && (this.SDADetail.UpdateCommand == null))
                {
                    this.DetailUpdate = this.SetSPCommand(this.DetailUpdateName);
                    this.SDADetail.UpdateCommand = this.DetailUpdate;
                }
                if ((this.DetailDeleteName != "") && (this.SDADetail.DeleteCommand == null))
                {
                    this.DetailDelete = this.SetSPCommand(this.DetailDeleteName);
                    this.SDADetail.DeleteCommand = this.DetailDelete;
                }
            }
        }

        /// <summary>
        /// Returns true without writing when no detail is configured. Otherwise it sends DTDetail's
        /// added, changed and deleted rows through the stored-procedure commands. It returns false
        /// on a SqlException, and other exceptions propagate. Called from DTMasterUpdate the
        /// commands carry its transaction; called directly they run without one.
        /// </summary>
        public bool DTDetailUpdate()
        {
            if (this.HaveDetail && !(this.DetailSqlString == ""))
            {
                this.InitDetailSqlCommand();
                try
                {
                    this.SDADetail.Update(this.DTDetail);
                }
                catch (SqlException)
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        public void GetDTDetail()
        {
            this.GetDTDetail(this.GridKey);
        }

        public void GetDTDetail(string KeyCode)
        {
            if (this.HaveDetail && !(this.DetailSqlString == ""))
            {
                string whereString = "";
                string orderString = "";
                if (this.DetailWhereString != "")
                {
                    whereString = whereString + "and (" + this.DetailWhereString + ") ";
                }
                if (this.DetailGridFiltrate != "")
                {
                    whereString = whereString + "and (" + this.DetailGridFiltrate + ") ";
                }
                if (this.DetailSearchFiltrate != "")
                {
                    whereString = whereString + "and (" + this.DetailSearchFiltrate + ") ";
                }
                if (this.DetailCodeFiltrate != "")
                {
                    whereString = whereString + "and (" + this.DetailCodeFiltrate + ") ";
                }
                whereString = whereString.TrimStart('a', 'n', 'd');
                if (whereString != "")
                {
                    whereString = " where " + whereString;
                }
                if (this.DetailOrderString != "")
                {
                    orderString = " order by " + this.DetailOrderString;
                }
                // A new select is built only when the where clause contains @key; otherwise the
                // previous DetailSelect is reused unchanged. Example: DetailWhereString pid=@key
                // gives " where  (pid=@key) " with @key bound to KeyCode.
                if (whereString.IndexOf("@key") != -1)
                {
                    this.DetailSelect = new SqlCommand(this.DetailSqlString + whereString + orderString);
                    this.DetailSelect.Parameters.Add(new SqlParameter("@key", KeyCode));
                }
                if (this.SDADetail == null)
                {
                    this.SDADetail = new SqlDataAdapter();
                }
                this.SDADetail.SelectCommand = this.DetailSelect;
                try
                {
                    this.DetailSelect.Connection = this.SqlConn;
                    // Any open connection is closed first so that the fill starts on a newly
                    // opened one.
                    if (this.SqlConn.State.ToString() != "Closed")
                    {
                        this.SqlConn.Close();
                    }
                    this.TimeOut.Enabled = true;
                    this.TimeOut.Start();
                    this.SqlConn.ConnectionString = this.GetConnectString("GetDetail");
                    if (this.SqlConn.ConnectionString == "")
                    {
                        return;
                    }
                    this.global.OpenSql(this.SqlConn);
                    this.DTDetail = new DataTable();
                    // A failed fill is tried once more. A SqlException from either attempt is
                    // swallowed by the outer handler, which leaves DTDetail empty or with its
                    // previous rows, depending on where the error occurred.
                    try
                    {
                        this.SDADetail.Fill(this.DTDetail);
                    }
                    catch
                    {
                        this.SDADetail.Fill(this.DTDetail);
                    }
                    if (this.DTDetail.Columns.Count > 0)
                        this.DTDetail.PrimaryKey = new DataColumn[] { this.DTDetail.Columns[this.DetailKeyField] };
                }
                catch (SqlException)
                {
                }
                finally
                {
                    this.TimeOut.Enabled = false;
                    this.TimeOut.Stop();
                    this.SqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Builds the command from DTStorageProcess, the parameter rows InitData loaded for this
        /// form.
        /// </summary>
        private SqlCommand SetSPCommand(string SPName)
        {
            return this.SetSPCommand(SPName, this.DTStorageProcess);
        }

        /// <summary>
        /// Returns a stored-procedure command on SqlConn whose parameters come from the rows of
        /// SPTable whose pz00202 equals SPName, in table row order. It returns null when no
        /// connection string is available. InitData and ReadSP order those rows by len(pz00203) and
        /// then pz00203, so numeric text sorts as numbers, for example 2 before 10.
        /// </summary>
        public SqlCommand SetSPCommand(string SPName, DataTable SPTable)
        {
            SqlCommand command = new SqlCommand();
            command.Connection = this.SqlConn;
            if (this.SqlConn.ConnectionString == "")
            {
                this.SqlConn.ConnectionString = this.GetConnectString("ReadSP");
            }
            if (this.SqlConn.ConnectionString == "")
            {
                return null;
            }
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = SPName;
            // A name with no matching rows yields a command with no parameters.
            DataRow[] rowArray = SPTable.Select("pz00202='" + SPName + "'");
            SqlDbType dbType = SqlDbType.VarChar;
            foreach (DataRow row in rowArray)
            {
                // Only five type names are recognised; any other, such as nvarchar or datetime, is
                // sent as VarChar.
                switch (this.FormatToString(row["pz00206"]))
                {
                    case "varchar":
                        dbType = SqlDbType.VarChar;
                        break;
                    case "decimal":
                        dbType = SqlDbType.Decimal;
                        break;
                    case "tinyint":
                        dbType = SqlDbType.TinyInt;
                        break;
                    case "int":
                        dbType = SqlDbType.Int;
                        break;
                    case "image":
                        dbType = SqlDbType.Image;
                        break;
                    default:
                        dbType = SqlDbType.VarChar;
                        break;
                }
                // SourceColumn names the DataTable column from which the adapter takes this
                // parameter's value on insert, update and delete.
                SqlParameter parameter = new SqlParameter(this.FormatToString(row["pz00204"]), dbType)
                {
                    SourceColumn = this.FormatToString(row["pz00205"])
                };
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// Reloads the field list with the same query InitData uses for its second result, but does
        /// not rebuild the Cbb option lists.
        /// </summary>
        public void GetDTField()
        {
            this.DTField = this.RunSql(string.Format("select sdpz008.*,pz01315,pz01304,pz01314 from sdpz008 left join sdpz013 on pz01313=pz00803 where pz00802='{0}' order by len(pz00809),pz00809", SqlLiteral(this.FormCode)));
        }

        /// <summary>
        /// Sends four selects in one batch, so the DataSet holds, in order, the form row, the field
        /// list, the control list and the stored-procedure parameter rows. It then loads the user's
        /// permission flags and the auto-code rule. When the batch returns no tables, nothing is
        /// changed.
        /// </summary>
        private void InitData(string TheFormCode)
        {
            string cmdText = "'" + SqlLiteral(TheFormCode) + "'";
            cmdText = string.Format("select * from sdpz001 where pz00102={0} ", cmdText) + string.Format("select sdpz008.*,pz01315,pz01304,pz01314 from sdpz008 left join sdpz013 on pz01313=pz00803 where pz00802={0} order by len(pz00809),pz00809 ", cmdText) + string.Format("select sdpz010.*,temp='',pz01304,pz01310,pz01315 from sdpz010 left join sdpz013 on pz01313=pz01012 where pz01002={0} order by len(pz01017),pz01017 ", cmdText) + "select * from sdpz002 where pz00208=" + cmdText + " order by len(pz00203),pz00203    ";
            DataSet set = this.RunSqlGetDataSet(cmdText);
            if ((set != null) && (set.Tables.Count > 0))
            {
                if (set.Tables[0].Rows.Count > 0)
                {
                    this.DRMessage = set.Tables[0].Rows[0];
                }
                else
                {
                    // With no matching form row, a blank new row of the same table is used
                    // instead, so InitMessage reads every setting as empty or 0.
                    this.DRMessage = set.Tables[0].NewRow();
                }
                this.InitMessage();
                this.DTField = set.Tables[1];
                this.DTControls = set.Tables[2];
                this.DTStorageProcess = set.Tables[3];
                // InitCBBChange must follow the assignment of DTField, which it reads.
                this.InitCBBChange();
                DataTable table;
                // The permission query selects rows whose pz02502 equals LoginUserID. For the
                // listed form codes, the form match is widened to fixed sets of two or three codes
                // instead of the form's own code.
                switch (this.FormCode)
                {
                    case "0010902":
                    case "0010904":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='0010904') and pz02502='{1}'", "0010902", SqlLiteral(this.global.LoginUserID)));
                        break;
                    case "0010916":
                    case "0010918": 
                    case "0010915":
                    case "0010917": 
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='0010904') and pz02502='{1}'", "0010916", SqlLiteral(this.global.LoginUserID)));
                        break;
                    case "02502":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}') and pz02502='{2}'", "02502", "1200212", SqlLiteral(this.global.LoginUserID)));
                        break;
                    case "0250202":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}') and pz02502='{2}'", "02502", "1200212", SqlLiteral(this.global.LoginUserID)));
                        break;
                    case "1200212":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}') and pz02502='{2}'", "02502", "1200212", SqlLiteral(this.global.LoginUserID)));
                        break;
                    case "1210202":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}' or pz00102='{3}') and pz02502='{2}'", "12192", "1210202", SqlLiteral(this.global.LoginUserID), "1210203"));
                        break;
                    case "1210203":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}' or pz00102='{3}') and pz02502='{2}'", "12192", "1210202", SqlLiteral(this.global.LoginUserID), "1210203"));
                        break;
                    case "1210102":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}' or pz00102='{3}') and pz02502='{2}'", "12190", "1210102", SqlLiteral(this.global.LoginUserID), "1210103"));
                        break;
                    case "1210103":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}' or pz00102='{3}') and pz02502='{2}'", "12190", "1210102", SqlLiteral(this.global.LoginUserID), "1210103"));
                        break;
                    case "1200305":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}') and pz02502='{2}'", "1200305", "12021", SqlLiteral(this.global.LoginUserID)));
                        break;
                    case "1201506":
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where (pz00102='{0}' or pz00102='{1}') and pz02502='{2}'", "1201506", "12023", SqlLiteral(this.global.LoginUserID))); 
                        break;
                    default:
                        table = this.RunSql(string.Format("select sdpz025.* from sdpz025 left join sdpz017 on pz01701=pz02503 left join sdpz001 on pz00101=pz01704 where pz00102='{0}' and pz02502='{1}'", SqlLiteral(this.FormCode), SqlLiteral(this.global.LoginUserID)));
                        break;
                }

                // admin and the listed form codes get every permission, and for form 10101 other
                // users get a fixed set. Everyone else gets only the flags named by their rows.
                // Flags are only raised here, never cleared, so a reload through RefreshData keeps
                // earlier grants.
                if (this.global.LoginUserName == "admin" || this.FormCode == "00137" || this.FormCode == "12123" || this.FormCode == "19929"
                    || this.FormCode == "19936" || this.FormCode == "19938" || this.FormCode == "12038"  || this.FormCode == "19989")
                {
                    this.Popedom_Read = 1;
                    this.Popedom_Add = 1;
                    this.Popedom_Del = 1;
                    this.Popedom_Edit = 1;
                    this.Popedom_Check = 1;
                    this.Popedom_UnCheck = 1;
                    this.Popedom_Print = 1;
                    this.Popedom_Oa = 1;
                }
                else if (this.global.LoginUserName != "admin" && this.FormCode == "10101")
                {
                    this.Popedom_Read = 1;
                    this.Popedom_Add = 0;
                    this.Popedom_Del = 0;
                    this.Popedom_Edit = 1;
                    this.Popedom_Check = 0;
                    this.Popedom_Print = 1;
                    this.Popedom_UnCheck = 1;
                    this.Popedom_Oa = 0;
                }
                else if (table != null)
                {
                    // A pz02504 value from 1 to 8 raises one flag: Read, Add, Check, Edit, Del,
                    // Print, UnCheck and Oa, in that order. Any other value is ignored.
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        if (this.FormatToString(table.Rows[i]["pz02504"]) == "1")
                        {
                            this.Popedom_Read = 1;
                        }
                        else if (this.FormatToString(table.Rows[i]["pz02504"]) == "2")
                        {
                            this.Popedom_Add = 1;
                        }
                        else if (this.FormatToString(table.Rows[i]["pz02504"]) == "3")
                        {
                            this.Popedom_Check = 1;
                        }
                        else if (this.FormatToString(table.Rows[i]["pz02504"]) == "4")
                        {
                            this.Popedom_Edit = 1;
                        }
                        else if (this.FormatToString(table.Rows[i]["pz02504"]) == "5")
                        {
                            this.Popedom_Del = 1;
                        }
                        else if (this.FormatToString(table.Rows[i]["pz02504"]) == "6")
                        {
                            this.Popedom_Print = 1;
                        }
                        else if (this.FormatToString(table.Rows[i]["pz02504"]) == "7")
                        {
                            this.Popedom_UnCheck = 1;
                        }
                        else if (this.FormatToString(table.Rows[i]["pz02504"]) == "8")
                        {
                            this.Popedom_Oa = 1;
                        }
                    }
                }
                // The rule is the setting whose key is C followed by the form code, for example
                // C12345 for form 12345; a missing setting gives an empty rule.
                if (this.AutoCodeField != "")
                {
                    this.AutoCodeRule = this.GetSettingValue("C" + this.FormCode);
                }
            }
        }

        /// <summary>
        /// Rebuilds the three parallel option lists from DTField. Each field row with pz00813 equal
        /// to 1 and a non-empty pz01315 adds one entry per comma-separated piece. Example: field f1
        /// with A,B adds (f1, 0, A) and (f1, 1, B), and empty pieces from a,,b are kept.
        /// </summary>
        private void InitCBBChange()
        {
            this.CbbFieldName = new List<string>();
            this.CbbFieldIndex = new List<int>();
            this.CbbFieldText = new List<string>();
            foreach (DataRow row in this.DTField.Rows)
            {
                if ((this.FormatToInt(row["pz00813"]) == 1) && (this.FormatToString(row["pz01315"]) != ""))
                {
                    string[] strArray = this.FormatToString(row["pz01315"]).Split(',');
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        this.CbbFieldName.Add(this.FormatToString(row["pz00803"]));
                        this.CbbFieldIndex.Add(i);
                        this.CbbFieldText.Add(strArray[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces SDAMaster with a new adapter when a master query exists, and attaches whichever
        /// master insert, update and delete procedures are configured. The new adapter has no
        /// select command until GetDTMaster runs again. With no master query the existing adapter
        /// is used, so it must not be null when any procedure name is set.
        /// </summary>
        public void InitSP()
        {
            if (this.MasterSqlString != "")
            {
                this.SDAMaster = new SqlDataAdapter();
            }
            if (this.MasterInsertName != "")
            {
                this.MasterInsert = this.SetSPCommand(this.MasterInsertName);
                this.SDAMaster.InsertCommand = this.MasterInsert;
            }
            if (this.MasterUpdateName != "")
            {
                this.MasterUpdate = this.SetSPCommand(this.MasterUpdateName);
                this.SDAMaster.UpdateCommand = this.MasterUpdate;
            }
            if (this.MasterDeleteName != "")
            {
                this.MasterDelete = this.SetSPCommand(this.MasterDeleteName);
                this.SDAMaster.DeleteCommand = this.MasterDelete;
            }
        }

        /// <summary>
        /// Reads the first sdoa009 row for this form code. With a row, it sets the ID and name and
        /// resets the restart flags and OAType to fixed values. With none, it clears only
        /// OAMasterID and leaves the other OA fields as they were.
        /// </summary>
        public void RefreashOA()
        {
            this.OATable = this.RunSql("select * from sdoa009 where oa00904='" + SqlLiteral(this.FormCode) + "'");
            if ((this.OATable == null) || (this.OATable.Rows.Count == 0))
            {
                this.OAMasterID = "";
            }
            else
            {
                this.OAMasterID = this.FormatToString(this.OATable.Rows[0]["oa00901"]);
                this.OAMasterName = this.FormatToString(this.OATable.Rows[0]["oa00902"]);
                this.OAMasterCanReStart = true;
                this.OAMasterEditDefaultReStart = false;
                this.OAType = 0;
            }
        }

        /// <summary>
        /// Returns the first row of the first result, or null when the query yields no table or no
        /// rows; SQL errors propagate.
        /// </summary>
        public DataRow RunSqlGetRow(string SqlString)
        {
            DataTable table = this.RunSql(SqlString);
            if (table != null)
            {
                if (table.Rows.Count > 0)
                {
                    return table.Rows[0];
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns the first result table. SQL errors propagate from RunSqlGetDataSet, and null
        /// comes back only when the batch yields no tables.
        /// </summary>
        public DataTable RunSql(string SqlString)
        {
            DataSet set = this.RunSqlGetDataSet(SqlString);
            if ((set != null) && (set.Tables.Count > 0))
            {
                return set.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// Same as the single-argument RunSql, since theType does not change the query that is run.
        /// </summary>
        public DataTable RunSql(string SqlString, string theType)
        {
            DataSet set = this.RunSqlGetDataSet(SqlString, theType);
            if ((set != null) && (set.Tables.Count > 0))
            {
                return set.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// Runs on the caller's connection, which is closed afterwards. SQL errors are swallowed
        /// and give null, because the DataSet then has no tables.
        /// </summary>
        public DataTable RunSql(string SqlString, SqlConnection connection)
        {
            DataSet set = this.RunSqlGetDataSet(SqlString, connection);
            if ((set != null) && (set.Tables.Count > 0))
            {
                return set.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// Returns the first cell as text, or "" when there is no table, no row or no column; a
        /// DBNull cell also gives "".
        /// </summary>
        public string RunSqlReadString(string SqlString)
        {
            DataTable table = this.RunSql(SqlString);
            if (table == null)
            {
                return "";
            }
            if ((table.Rows.Count > 0) && (table.Columns.Count > 0))
            {
                return table.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// Only the command text is run. The command's parameters, connection and transaction are
        /// not passed on, so text that names parameters fails because none are sent.
        /// </summary>
        public DataTable RunSql(SqlCommand sqlCommand)
        {
            return this.RunSql(sqlCommand.CommandText);
        }

        public DataSet RunSqlGetDataSet(string SqlString)
        {
            return this.RunSqlGetDataSet(SqlString, "");
        }

        /// <summary>
        /// No connection is opened explicitly: SqlDataAdapter.Fill opens the new connection and
        /// closes it again. Every result set of a batch becomes its own table, which InitData
        /// relies on. SqlExceptions are rethrown to the caller.
        /// </summary>
        public DataSet RunSqlGetDataSet(string SqlString, string theType)
        {
            SqlConnection connection = new SqlConnection(this.global.ConnectionString);
            DataSet dataSet = new DataSet();
            SqlDataAdapter adapter = new SqlDataAdapter(SqlString, connection);
            try
            {
                adapter.Fill(dataSet);
            }
            catch (SqlException)
            {
                throw;
            }
            finally
            {
                connection.Close();
                this.TimeOut.Enabled = false;
                this.TimeOut.Stop();
            }
            return dataSet;
        }

        /// <summary>
        /// If the caller's connection is closed, its connection string is replaced by the global
        /// one before filling. Any SqlException is swallowed and an empty DataSet returned, and the
        /// connection is closed in every case, even when it arrived open.
        /// </summary>
        public DataSet RunSqlGetDataSet(string SqlString, SqlConnection connection)
        {
            DataSet dataSet = new DataSet();
            SqlDataAdapter adapter = new SqlDataAdapter(SqlString, connection);
            try
            {
                if (connection.State.ToString() == "Closed")
                {
                    this.TimeOut.Enabled = true;
                    this.TimeOut.Start();
                    connection.ConnectionString = this.GetConnectString(SqlString);
                }
                adapter.Fill(dataSet);
            }
            catch (SqlException)
            {
            }
            finally
            {
                connection.Close();
                this.TimeOut.Enabled = false;
                this.TimeOut.Stop();
            }
            return dataSet;
        }

        /// <summary>
        /// Runs a statement that returns no rows on a new connection. It returns false for empty
        /// text or a SqlException and true otherwise; other exceptions propagate.
        /// </summary>
        public bool ExecuteSQL(string SQLString)
        {
            if (SQLString == "")
            {
                return false;
            }
            SqlConnection connection = new SqlConnection();
            try
            {
                if (connection.State.ToString() != "Closed")
                {
                    connection.Close();
                }
                SqlCommand command = new SqlCommand(SQLString, connection);
                this.TimeOut.Enabled = true;
                this.TimeOut.Start();
                connection.ConnectionString = this.GetConnectString(SQLString);
                this.global.OpenSql(connection);
                command.ExecuteNonQuery();
            }
            catch (SqlException)
            {
                return false;
            }
            finally
            {
                this.TimeOut.Enabled = false;
                this.TimeOut.Stop();
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// Builds an adapter with insert, update and delete procedure commands for any form code:
        /// true uses the master procedure names and false the detail names. The adapter has no
        /// select command. A form code with no configuration row leaves theMessageRow null, so the
        /// name lookups throw NullReferenceException.
        /// </summary>
        public virtual SqlDataAdapter ReadSP(string vFormCode, bool MasterOrDetail)
        {
            SqlDataAdapter adapter = new SqlDataAdapter();
            DataTable theTable;
            string updateName;
            string insertName;
            string deleteName;
            DataRow theMessageRow;


            theMessageRow = null;
            insertName = "";
            updateName = "";
            deleteName = "";
            DataTable messageTable = this.RunSql("select * from sdpz001 where pz00102='" + SqlLiteral(vFormCode) + "'");
            if (messageTable.Rows.Count > 0)
            {
                theMessageRow = messageTable.Rows[0];
            }
            if (MasterOrDetail)
            {
                insertName = theMessageRow["pz00109"].ToString();
                updateName = theMessageRow["pz00110"].ToString();
                deleteName = theMessageRow["pz00111"].ToString();
            }
            else
            {
                insertName = theMessageRow["pz00117"].ToString();
                updateName = theMessageRow["pz00118"].ToString();
                deleteName = theMessageRow["pz00119"].ToString();
            }
            // Only the parameter rows of the three named procedures for this form are loaded, in
            // the same order InitData uses. Each command then takes its own rows from that table.
            string cmdText = "select * from sdpz002 where (pz00202='" + SqlLiteral(insertName) + "' or pz00202='" + SqlLiteral(updateName) + "' or pz00202 = '" + SqlLiteral(deleteName) + "') and pz00208='" + SqlLiteral(vFormCode) + "' order by len(pz00203),pz00203";
            theTable = this.RunSql(cmdText);
            adapter.InsertCommand = this.SetSPCommand(insertName, theTable);
            adapter.UpdateCommand = this.SetSPCommand(updateName, theTable);
            adapter.DeleteCommand = this.SetSPCommand(deleteName, theTable);
            return adapter;
        }

        /// <summary>
        /// Example: ID C12345 reads pa00103 from the sdpa001 row whose pa00107 is C12345; with no
        /// such row the result is "".
        /// </summary>
        public string GetSettingValue(string ID)
        {
            return this.ReadString("select pa00103 from sdpa001 where pa00107='" + SqlLiteral(ID) + "'");
        }

        /// <summary>
        /// Follows the same result rules as RunSqlReadString: the first cell as text, or "" when
        /// nothing is returned.
        /// </summary>
        public string ReadString(string SQLString)
        {
            DataTable table = this.RunSql(SQLString);
            if ((table != null) && (table.Rows.Count > 0) && (table.Columns.Count > 0))
            {
                return table.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// Fits text inside a single-quoted SQL literal by doubling each quote, so it's becomes
        /// it''s. Null gives "", and the caller adds the surrounding quotes.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            if (value == null)
            {
                return "";
            }
            return value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Null gives "", and DBNull.Value also gives "" through its ToString, so empty database
        /// cells compare equal to "".
        /// </summary>
        private string FormatToString(object vText)
        {
            if (vText == null)
            {
                return "";
            }
            return vText.ToString();
        }

        /// <summary>
        /// Parses the value's text as an int, so "42" gives 42. Null, DBNull, empty text, decimal
        /// text such as 1.5 and out-of-range text all give 0.
        /// </summary>
        public int FormatToInt(object vText)
        {
            if (vText == null)
            {
                return 0;
            }
            try
            {
                return int.Parse(vText.ToString());
            }
            catch
            {
                return 0;
            }
        }
    }
}
