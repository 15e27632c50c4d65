/*
 * Runs SQL queries and schema lookups over ODBC, OLE DB or SqlClient, picking the provider from
 * substrings of the connection string, and keeps the results in public lists for callers to read.
 * sql_tab fills fld with column names and res with one tab-joined string per row. csv_tab writes
 * those two lists to a file, so it must follow sql_tab, and sql_clr empties them. get_pks fills
 * pks with key column names and get_tbs appends table names to tbs. Failures set err and go to the
 * log writer lp, with passwords removed from logged connection strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;

public class CSQL
{
    /// <summary>
    /// Cleared only at the start of sql_tab and set by any failing method, so after sql_tab returns
    /// 0 an empty err means the query simply produced no rows.
    /// </summary>
    public string err;
    public List<string> tbs;
    public List<string> fld;
    /// <summary>
    /// Each entry is one result row, with its column values joined by tab characters in the order
    /// of fld.
    /// </summary>
    public List<string> res;
    public List<string> pks;
    /// <summary>
    /// Working buffer for the row being built in sql_tab; it is reset to empty after each row is
    /// added to res.
    /// </summary>
    public string row;
    /// <summary>
    /// When true, sql_tab also logs successful queries; errors are logged either way.
    /// </summary>
    public bool bvrb;

    // ----------------------------- database access classes

    OdbcDataReader	obdr;
    OleDbDataReader	oldr;
    SqlDataReader   sqdr;

    /// <summary>
    /// Only the constructor and finalizer check lp for null; every other method writes to it
    /// directly and needs a real writer.
    /// </summary>
    StreamWriter    lp;

    // ----------------------------- constructor

    public CSQL(StreamWriter fp)
    {
        tbs = new List<string> ();
        fld = new List<string> ();
        res = new List<string> ();
        pks = new List<string> ();
        err = "";
        row = "";
        lp = fp;
        bvrb = false;

        if (lp != null)
        {
            lp.WriteLine("CSQL ()");
            lp.Flush();
        }

    } // end constructor

    // ----------------------------- hide_pwd

    static string hide_pwd(string cstr)
    {
        try
        {
            // Parses the string into key/value pairs, drops the Password and PWD keys and rebuilds
            // the rest. Key lookup in the builder ignores case, so pwd= is dropped too.
            DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
            csb.ConnectionString = cstr;
            csb.Remove("Password");
            csb.Remove("PWD");
            return csb.ConnectionString;
        }

        catch (Exception)
        {
            // A string the builder cannot parse is logged as empty rather than written out raw.
            return "";
        }

    } // end hide_pwd

    // ----------------------------- get_pks

    public int get_pks(string cstr, string name, int dtyp)
    {
        DataTable sdt = null;

        try
        {

            // ODBC connect

            if (cstr.Contains("DSN="))
            {
                // This branch and the Server= branch below are independent ifs. A string holding
                // both runs both, and the second clears pks again, so its result wins. A string
                // holding neither leaves pks untouched, still logs OK and returns 0.
                using (OdbcConnection odbcCon = new OdbcConnection(cstr))
                {
                	odbcCon.Open();
                    pks.Clear();

                	// The restriction array puts the table name third, so only that table's
                	// indexes come back; each schema row is one column of one index.
                	sdt = odbcCon.GetSchema("Indexes", new String[4] { null, null, name, null });

                    string colval;

                    bool bpk;
                    int j;
                    int i;

                    for (i = 0; i < sdt.Rows.Count; i++)
                    {
                        // bpk is reset for each row and set while passing INDEX_NAME. It therefore
                        // affects COLUMN_NAME only when that schema column comes later in the
                        // column order.
                        bpk = false;

                        for (j = 0; j < sdt.Columns.Count; j++)
                        {
                            // An index counts when its name contains PRIMARY or _PK, and with dtyp
                            // 4 every index counts. Rows (PRIMARY, id), (PRIMARY, id), (IX_city,
                            // city) give pks [id], or [id, city] when dtyp is 4.
                            if (sdt.Columns[j].ToString().Contains("INDEX_NAME"))
                            {
                                if (sdt.Rows[i][j].ToString().Contains("PRIMARY"))
                                {
                                    bpk = true;
                                }

                                // tsql does not implement PRIMARY keyword

                                if (sdt.Rows[i][j].ToString().Contains("_PK"))
                                {
                                    bpk = true;
                                }

                                // just get all indexes
                                
                                if (dtyp == 4) bpk = true;
                            } // end if INDEX_NAME

                            if (sdt.Columns[j].ToString().Contains("COLUMN_NAME"))
                            {
                                if (bpk == true)
                                {
                                    colval = sdt.Rows[i][j].ToString();

                                    // Duplicate check by linear scan with case-sensitive
                                    // String.Compare, so Id and id would both be kept.
                                    for (int k = 0; k < pks.Count; k++)
                                    {
                                        // if this column already in list, do not add

                                        if (String.Compare(pks[k], colval) == 0) bpk = false;

                                    }

                                    if (bpk == true) pks.Add(colval);

                                }

                            } // end if COLUMN_NAME

                        } // end for j

                    } // end for i

                } // end using

            } // end ODBC connect

            //

            // ADO.NET connect

            if (cstr.Contains("Server="))
            {
                // Same scan as the ODBC branch, but over SqlClient's IndexColumns schema, whose
                // column names are lower-case.
                using (SqlConnection sqlCon = new SqlConnection(cstr))
                {
                    sqlCon.Open();
                    pks.Clear();
                	sdt = sqlCon.GetSchema("IndexColumns", new String[4] { null, null, name, null });

                    string colval;

                    bool bpk;
                    int j;
                    int i;

                    for (i = 0; i < sdt.Rows.Count; i++)
                    {
                        bpk = false;

                        for (j = 0; j < sdt.Columns.Count; j++)
                        {
                            if (sdt.Columns[j].ToString().Contains("constraint_name"))
                            {
                                // Only constraint names containing PK__ count, which is the form
                                // SQL Server gives primary keys it names itself. dtyp is not
                                // consulted in this branch.
                                if (sdt.Rows[i][j].ToString().Contains("PK__"))
                                {
                                    bpk = true;
                                }

                            } // end if constraint_name

                            if (sdt.Columns[j].ToString().Contains("column_name"))
                            {
                                if (bpk == true)
                                {
                                    colval = sdt.Rows[i][j].ToString();

                                    for (int k = 0; k < pks.Count; k++)
                                    {
                                        // if this column already in list, do not add

                                        if (String.Compare(pks[k], colval) == 0) bpk = false;

                                    }

                                    if (bpk == true) pks.Add(colval);

                                }

                            } // end if column_name

                        } // end for j

                    } // end for i

                } // end using

            } // end ADO.NET connect

            lp.WriteLine("CSQL::get_pks ({0} {1}) OK ...", hide_pwd(cstr), name);
            lp.Flush();

        }

        catch (Exception e)
        {
            // Returns 1 on failure and 0 on success, unlike sql_tab, which returns a row count.
            err = "CSQL::" + e.Message;
            lp.WriteLine("CSQL::get_pks ({0}) {1} {2}", hide_pwd(cstr), name, e.Message);
            lp.Flush();
            return 1;
        }


        //

        return 0;

    } // end get_pks

    // ----------------------------- get_tbs

    public int get_tbs(string cstr)
    {
        DataTable sdt = null;

        try
        {

            // OleDb connect

            if (cstr.Contains("Provider="))
            {
                // Only OLE DB strings are handled. Any other string skips straight to the OK log
                // and returns 0 with tbs unchanged.
                using (OleDbConnection oldbCon = new OleDbConnection(cstr))
                {
                	oldbCon.Open();

                    sdt = oldbCon.GetSchema("Tables");

                    string tnam;

                    for (int i = 0; i < sdt.Rows.Count; i++)
                    {
                        // Column 2 of the OLE DB Tables schema is TABLE_NAME.
                        tnam = sdt.Rows[i][2].ToString(); 

                        // tbs is never cleared in this file, so calling get_tbs twice lists each
                        // table twice.
                        if (!tnam.Contains("MSys")) tbs.Add(tnam);

                    }

                }

            } // end OleDb connect

            lp.WriteLine("CSQL::get_tbs ({0}) OK ...", hide_pwd(cstr));
            lp.Flush();

        }

        catch (Exception e)
        {
            err = "CSQL::" + e.Message;
            lp.WriteLine("CSQL::get_tbs ({0}) {1}", hide_pwd(cstr), e.Message);
            lp.Flush();
            return 1;
        }


        //

        return 0;

    } // end get_tbs

    // ----------------------------- sql_tab

    public int sql_tab(string cstr, string qstr)
    {
        // Names the provider branch for log lines only. It stays UNKNOWN when the failure comes
        // before a branch is chosen, for example a null cstr failing at Contains.
        string tipo = "UNKNOWN";

        try
        {
            // Clearing first means a failing query leaves fld and res holding only what was read
            // before the error, never the previous result.
            err = "";
            fld.Clear();
            res.Clear();

            string colval;
            int i;

            // ODBC connect

            if (cstr.Contains("DSN="))
            {
                // Branch order matters: DSN= is tested first, then Provider=, and everything else
                // goes to SqlClient. A string holding both DSN= and Provider= is therefore run
                // through ODBC.
                tipo = "ODBC";

                using (OdbcConnection odbcCon = new OdbcConnection(cstr))
                {
                    using (OdbcCommand odbcCmd = new OdbcCommand(qstr, odbcCon))
                    {
                        odbcCon.Open();

                        obdr = odbcCmd.ExecuteReader();

                        // Column names are collected only when rows exist. A query returning no
                        // rows leaves fld empty too, and csv_tab then writes an empty header line.
                        if (obdr.HasRows)
                        {
                            for (i = 0; i < obdr.FieldCount; i++)
                            {
                                fld.Add(obdr.GetName(i));
                            }

                            while (obdr.Read())
                            {
                                for (i = 0; i < obdr.FieldCount; i++)
                                {
                                    // Binary values become lowercase hex, two characters per byte:
                                    // bytes 0x0A, 0xFF give 0aff. Other values use ToString, so a
                                    // database NULL becomes an empty field.
                                    if (obdr[i].GetType().Name == "Byte[]")
                                    {
                                        colval = "";

                                        Byte[] blob = (Byte[])obdr[i];

                                        for (int j = 0; j < blob.Length; j++)
                                        {
                                            Byte berg = blob[j];
                                            colval += berg.ToString("x2");
                                        }

                                    } else colval = obdr[i].ToString();

                                    // The first value starts the row and later ones follow a tab,
                                    // so values 1, abc, 0aff give the string 1<TAB>abc<TAB>0aff.
                                    if (i == 0) row = colval;
                                    else row = row + "\t" + colval;

                                }

                                res.Add(row);
                                row = "";

                            }

                        } // end has rows

                        obdr.Close();

                    } // end using command

                } // end using connect

            } // end ODBC connect

            //

            // OleDB connect

            else if (cstr.Contains("Provider="))
            {
                // Same reading loop as the ODBC branch, run over an OLE DB reader.
                tipo = "OleDb";

                using (OleDbConnection oldbCon = new OleDbConnection(cstr))
                {
                    using (OleDbCommand oldbCmd = new OleDbCommand(qstr, oldbCon))
                    {
                        oldbCon.Open();

                        oldr = oldbCmd.ExecuteReader();

                        if(oldr.HasRows)
                        {
                            for (i = 0; i < oldr.FieldCount; i++)
                            {
                                fld.Add(oldr.GetName(i));
                            }

                            while (oldr.Read())
                            {
                                for (i = 0; i < oldr.FieldCount; i++)
                                {
                                    if (oldr[i].GetType().Name == "Byte[]")
                                    {
                                        colval = "";

                                        Byte[] blob = (Byte[])oldr[i];

                                        for (int j = 0; j < blob.Length; j++)
                                        {
                                            Byte berg = blob[j];
                                            colval += berg.ToString("x2");
                                        }

                                    } else colval = oldr[i].ToString();

                                    if (i == 0) row = colval;
                                    else row = row + "\t" + colval;

                                }

                                res.Add(row);
                                row = "";

                            }

                        } // end has rows

                    } // end using command

                } // end using connect

            } // end OleDb connect

            //

            // ADO.NET connect

            else
            {
                // Any string with neither DSN= nor Provider= is treated as a SqlClient connection
                // string. An unrecognised format therefore fails in the SqlConnection constructor
                // or in Open, and ends up in the catch.
                tipo = "ADO.NET";

                using (SqlConnection sqlCon = new SqlConnection(cstr))
                {
                    using (SqlCommand sqlCmd = new SqlCommand(qstr, sqlCon))
                    {
                        sqlCon.Open();

                        sqdr = sqlCmd.ExecuteReader();

                        if (sqdr.HasRows)
                        {
                            for (i = 0; i < sqdr.FieldCount; i++)
                            {
                                fld.Add(sqdr.GetName(i));
                            }

                            while (sqdr.Read())
                            {
                                for (i = 0; i < sqdr.FieldCount; i++)
                                {
                                    if (sqdr[i].GetType().Name == "Byte[]")
                                    {
                                        colval = "";

                                        Byte[] blob = (Byte[])sqdr[i];

                                        for (int j = 0; j < blob.Length; j++)
                                        {
                                            Byte berg = blob[j];
                                            colval += berg.ToString("x2");
                                        }

                                    } else colval = sqdr[i].ToString();

                                    if (i == 0) row = colval;
                                    else row = row + "\t" + colval;

                                }

                                res.Add(row);
                                row = "";

                            }

                        } // end has rows

                        sqdr.Close();

                    } // end using command

                } // end using connect
            }

            //

            if (bvrb)
            {
                lp.WriteLine("CSQL::sql_tab ({0}) {1} OK ...", qstr, tipo);
                lp.Flush();
            }
        }

        catch (Exception e)
        {
            // Returns 0 on failure, the same as an empty result; err, cleared on entry, tells the
            // two apart.
            err = "CSQL::" + e.Message;
            lp.WriteLine("CSQL::sql_tab ({0}) {1}, {2}", qstr, tipo, e.Message); lp.Flush();
            return 0;
        }


        //

        return res.Count;

    } // end sql_tab

    // ----------------------------- csv_tab

    public int csv_tab(string file)
    {
        try
        {
            // StreamWriter(file) replaces any existing file and writes UTF-8 text.
            using (StreamWriter sw = new StreamWriter(file))
            {
                // header

                int i;
                string str = "";

                for (i = 0; i < fld.Count; i++)
                {
                    if (i == 0) str = fld[i];
                    else str = str + "," + fld[i];
                }

                sw.WriteLine(str);
                sw.Flush();

                // rows

                int j;

                for (j = 0; j < res.Count; j++)
                {
                    str = res[j];
                    // Tabs become commas with no quoting. A value that holds a comma spills into
                    // an extra column: a row a<TAB>b,c becomes a,b,c with three fields.
                    str = str.Replace("\t", ",");
                    sw.WriteLine(str);
                }

                sw.Flush();

            } // end using
        }

        catch (Exception e)
        {
            err = "CSQL::" + e.Message;
            lp.WriteLine("CSQL::csv_tab ({0}) {1}", file, e.Message);
            lp.Flush();
            return 1;
        }


        //

        return 0;

    } // end csv_tab

    // ----------------------------- frmt_str

    public string frmt_str(string qstr)
    {
        string hstr;
        hstr = qstr;

        try
        {
            // Replacements run in this order as case-sensitive substring matches. Keywords inside
            // identifiers also split (AND inside BRAND), and lowercase SQL is left as it is. The
            // DISTINCT rule drops its leading space and the SELECT rule then adds a break, so
            // SELECT DISTINCT a becomes SELECT\r\nDISTINCT\r\n a.
            hstr = hstr.Replace(" DISTINCT", "DISTINCT\r\n");
            // Runs before the plain SELECT rule, so a nested SELECT first moves to its own line
            // and then also gets a break after it.
            hstr = hstr.Replace(" SELECT", "\r\nSELECT");
            hstr = hstr.Replace("SELECT", "SELECT\r\n");
            hstr = hstr.Replace("FROM", "\r\nFROM\r\n");
            hstr = hstr.Replace("LEFT", "\r\nLEFT");
            hstr = hstr.Replace("RIGHT", "\r\nRIGHT");
            hstr = hstr.Replace("JOIN", "\r\nJOIN\r\n");
            hstr = hstr.Replace("WHERE", "\r\nWHERE\r\n");
            hstr = hstr.Replace("AND", "\r\nAND\r\n");
            hstr = hstr.Replace(" OR ", " OR\r\n ");
            hstr = hstr.Replace("ORDER BY", "\r\nORDER BY\r\n");
            // Commas go last, so SELECT a, b FROM t WHERE x=1 ends as SELECT\r\n a,\r\n b
            // \r\nFROM\r\n t \r\nWHERE\r\n x=1.
            hstr = hstr.Replace(",", ",\r\n");
        }

        catch (Exception e)
        {
            lp.WriteLine("CSQL::frmt_str ({0}) {1}", qstr, e.Message);
            lp.Flush();
            // hstr holds the last completed replacement, so a failure returns partly formatted
            // text. A null qstr fails at the first Replace and returns null.
            return hstr;
        }

        return hstr;

    } // end frmt_str

    // ----------------------------- sql_clr

    public int sql_clr()
    {
        // Leaves err, tbs and pks as they are; after this call csv_tab writes only an empty header
        // line.
        fld.Clear();
        res.Clear();
        return 0;

    } // end sql_clr

    // ----------------------------- destructor

    ~CSQL()
    {
        // At exit the log's file stream may be closed before this finalizer runs: then nothing is written.
        if (lp != null && lp.BaseStream != null && lp.BaseStream.CanWrite)
        {
            lp.WriteLine("~CSQL ()");
            lp.Flush();
        }

    } // end destructor

} // end CSQL
