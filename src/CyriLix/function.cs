/*
 * Helpers for an application backed by SQL Server: running queries and commands, changing the
 * schema, converting strings, dates and numbers, sending e-mail and SMS with database logs, and
 * building a cached hardware fingerprint. Every SQL helper goes through OpenConnection, which
 * reads the "ConnectionString" configuration entry and stores a new connection in the con field.
 * GetData, GetSchema, ExecuteCommand, ExecuteScalar and ExecuteScalarString close that connection
 * in a finally block, while ExecuteReader leaves closing to the reader it returns. The table,
 * column, index and procedure helpers first run an existence count through ExecuteScalar and then
 * send DDL through ExecuteCommand, so each step opens and closes its own connection. Many text
 * values that the code places inside quoted SQL literals pass through SqlText, and small
 * converters such as StringToInt, CharSlNo and StringToDecimal are reused by IsDate, SecToHour and
 * IsMobileNo.
 */
using System;
using System.Runtime;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Management;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Net;
using System.IO;
using System.Diagnostics;


using System.Net.NetworkInformation;


using Newtonsoft.Json;


using System.ServiceProcess;


/// <summary>
/// Each instance keeps one current connection in con and one current command in command, and every
/// database call overwrites them, so an instance runs one call at a time; the static fields are
/// shared by all instances.
/// </summary>
public class FunctionClass
{
    public static bool flag, mflag;
    public SqlConnection con;
    public OdbcConnection odbcCon;
    SqlCommand command;

    static Exception _LastException;

    public static string userName = "";
    
    //Declare an Exception to store last exception
    public static Exception LastException
    {
        // Static, so every instance sees the same stored exception.
        get { return _LastException; }
        set
        {
            // Skipping the assignment when the value is already stored has the same result as
            // always assigning; either way the property holds the most recent value set.
            if (value != _LastException)
            { _LastException = value; }
        }
    }
    public FunctionClass()
    {

    }

    public void OpenConnection()
    {
        try
        {
            // The connection string is read from configuration on every call, and the con field is
            // replaced each time. If the "ConnectionString" entry is missing, the indexer yields
            // null and the resulting exception is rethrown below as an "Application Error".
            con = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ToString());
            con.Open();
        }
        catch (SqlException Ex)
        {
            // SqlException is caught before the general case so that database failures get a
            // "Database Error" prefix; the original exception is kept as InnerException.
            throw new Exception("Database Error: " + Ex.Message, Ex);
        }
        catch (Exception Ex)
        {
            throw new Exception("Application Error: " + Ex.Message, Ex);
        }

    }

    public void CloseConnection()
    {
        // Only a connection that is not already closed is closed and disposed; con keeps its
        // reference either way, and OpenConnection replaces it on the next call.
        if (con != null)
        {
            if (con.State != ConnectionState.Closed)
            {
                con.Close();
                con.Dispose();
            }
        }
    }

    // doubles single quotes so a value can be placed inside a SQL string literal
    private static string SqlText(string value)
    {
        // A null value becomes an empty string, so a caller that writes '…' around the result gets
        // '' in the SQL. Example: O'Brien becomes O''Brien.
        return value == null ? "" : value.Replace("'", "''");
    }

    // GetData function returns a Data Table. 
    // the connection is closed when done, also after an error.
    public DataTable GetData(string sqlString)
    {
        // The connection is opened before the try block, so an open failure propagates straight
        // from OpenConnection, already wrapped, and the finally block below does not run for it.
        OpenConnection();
        SqlDataAdapter adapter = new SqlDataAdapter(sqlString, con);
        DataTable dt = new DataTable();

        try
        {
            // Fill runs the query on the connection that OpenConnection has just opened; the
            // table's columns come from the result set.
            adapter.Fill(dt);
        }
        catch (SqlException ex)
        {
            // The SQL Server error number is put straight in front of the message with no
            // separator, so error 208 gives text such as "Database Error: 208Invalid object name
            // …".
            throw new Exception("Database Error: " + ex.Number + ex.Message, ex);
        }
        catch (Exception ex)
        {
            throw new Exception("Application Error: " + ex.Message, ex);
        }
        finally
        {
            adapter.Dispose();
            // Closing in finally means the connection is released whether Fill succeeded or threw.
            CloseConnection();
        }
        return dt;
    }
    // GetData function reads DBF tables through ODBC and returns a Data Table. 
    public DataTable GetData(string dbfPath, string sqlString)
    {
        // Reads dBASE/FoxPro tables through the Visual FoxPro ODBC driver; dbfPath is the folder
        // that holds the .dbf files, and the table name goes in the SQL text.
        odbcCon = new OdbcConnection("Driver={Microsoft Visual FoxPro Driver};" + "SourceType=DBF;" + "SourceDB=" + dbfPath + ";" + "Exclusive=No; Collate=Machine;NULL=NO;DELETED=NO;" + "BACKGROUNDFETCH=NO;");

        OdbcCommand cmd = new OdbcCommand(sqlString, odbcCon);
        DataTable dt = new DataTable();

        odbcCon.Open();
        try
        {
            // DataTable.Load reads the whole reader; closing the connection in the finally block
            // then releases the driver, even if reading throws. Exceptions here are not wrapped,
            // unlike the SQL Server overload.
            dt.Load(cmd.ExecuteReader());
        }
        finally
        {
            odbcCon.Close();
        }

        return dt;
    }
    // GetSchema function returns an empty Data Table with the table's columns. 
    // the connection is closed when done, also after an error.
    public DataTable GetSchema(string tableName)
    {
        OpenConnection();
        // The condition 1 = 2 matches no rows, so Fill brings back only the column definitions.
        // The result is an empty table whose schema can be read or cloned.
        SqlDataAdapter adapter = new SqlDataAdapter("SELECT * FROM " + tableName + " WHERE 1 = 2 ", con);
        DataTable dt = new DataTable();

        try
        {
            adapter.Fill(dt);
        }
        catch (SqlException ex)
        {
            throw new Exception("Database Error: " + ex.Number + ex.Message, ex);
        }
        catch (Exception ex)
        {
            throw new Exception("Application Error: " + ex.Message, ex);
        }
        finally
        {
            adapter.Dispose();
            CloseConnection();
        }

        return dt;
    }

    // ExecuteCommand function returns number of rows affected. 
    // the connection is closed when done, also after an error.	
    public int ExecuteCommand(string sqlString)
    {
        // tryAgain is set to true once the command succeeds; despite its name it means "done", and
        // the loop ends when it is true.
        bool tryAgain = false;
        var noOfRows = -1;

        // One Random is created per call so that the waits between retries vary.
        var randomNumGenerator = new Random();
        while (!tryAgain)
        {

            try
            {
                OpenConnection();
                command = new SqlCommand(sqlString, con);
                // ExecuteNonQuery returns the count of affected rows, or -1 for statements such as
                // DDL that report none.
                noOfRows = command.ExecuteNonQuery();
                tryAgain = true;
            }
            catch (SqlException ex)
            {
                // SQL Server error 1205 means this session was picked as a deadlock victim. The
                // loop waits 1000 to 4999 ms and runs the same statement again on a new
                // connection, with no limit on the number of tries; any other SQL error ends the
                // loop by throwing.
                if (ex.Number == 1205) // Deadlock
                {
                    System.Threading.Thread.Sleep(randomNumGenerator.Next(1000, 5000));
                }
                else
                {
                    // The failing SQL text is added to the message so that the statement can be
                    // identified from the log.
                    throw new Exception("Database Error : " + ex.Message + " in " + sqlString, ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Application Error : " + ex.Message + " in " + sqlString, ex);
            }
            finally
            {
                // command can still hold the previous call's object if OpenConnection threw before
                // a new one was assigned; disposing it again is harmless.
                if (command != null)
                    command.Dispose();
                // Closing in finally gives each retry a fresh connection through OpenConnection.
                CloseConnection();
            }
        }
        return noOfRows;
    }

    // ExecuteScalar function returns the first value of the result as an integer. 
    // the connection is closed when done, also after an error.
    public int ExecuteScalar(string sqlString)
    {
        bool tryAgain = false;
        var result = -1;

        var randomNumGenerator = new Random();
        while (!tryAgain)
        {

            try
            {

                OpenConnection();
                command = new SqlCommand(sqlString, con);
                // Convert.ToInt32 turns a null result (no rows) into 0, while DBNull throws
                // InvalidCastException, which ends up as an "Application Error". Example: COUNT(*)
                // returning 7 gives 7.
                result = Convert.ToInt32(command.ExecuteScalar());
                tryAgain = true;
            }
            catch (SqlException ex)
            {
                if (ex.Number == 1205) // Deadlock
                {
                    // Same deadlock rule as ExecuteCommand: error 1205 waits 1000 to 4999 ms and
                    // retries without a limit.
                    System.Threading.Thread.Sleep(randomNumGenerator.Next(1000, 5000));
                }
                else
                {
                    throw new Exception("Database Error: " + ex.Message + " " + sqlString, ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Application Error: " + ex.Message, ex);
            }
            finally
            {
                if (command != null)
                    command.Dispose();
                CloseConnection();
            }
        }
        return result;
    }
    

    /// <summary>
    /// Works like ExecuteScalar with the same deadlock retry, but returns the first value as text.
    /// </summary>
    public string ExecuteScalarString(string sqlString)
    {
        bool tryAgain = false;
        string result = null;

        var randomNumGenerator = new Random();
        while (!tryAgain)
        {

            try
            {
                OpenConnection();
                command = new SqlCommand(sqlString, con);
                // Convert.ToString gives an empty string both for a null result (no rows) and for
                // DBNull, so callers test for "" rather than for null.
                result = Convert.ToString(command.ExecuteScalar());
                tryAgain = true;
            }
            catch (SqlException ex)
            {
                if (ex.Number == 1205) // Deadlock
                {
                    System.Threading.Thread.Sleep(randomNumGenerator.Next(1000, 5000));
                }
                else
                {
                    throw new Exception("Database Error: " + ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Application Error: " + ex.Message, ex);
            }
            finally
            {
                if (command != null)
                    command.Dispose();
                CloseConnection();
            }
        }
        return result;
    }

    // ExecuteReader function returns Sql Data Reader. 
    // the connection stays open until the reader is closed.

    public SqlDataReader ExecuteReader(string sqlString)
    {
        // The connection opened here is not closed by this method.
        OpenConnection();
        command = new SqlCommand(sqlString, con);
        // With CommandBehavior.CloseConnection, closing the returned reader also closes the
        // connection, so the caller has to close or dispose the reader.
        return command.ExecuteReader(CommandBehavior.CloseConnection);
    }
    

    /// <summary>
    /// Swaps the first two parts of a slash-separated date, turning day/month/year into
    /// month/day/year. Example: "25/12/2020" gives "12/25/2020".
    /// </summary>
    public string DateToMDY(string dt)
    {
        string[] strDate;

        strDate = dt.Split('/');
        // Removing the slashes and trimming detects input made only of slashes and spaces, such as
        // " / / ", which gives an empty result instead of reordered blanks.
        string str = dt.Replace('/', ' ');
        if (str.Trim() == "")
            return "";
        else
            return (strDate[1] + "/" + strDate[0] + "/" + strDate[2]);
    }

    // convert dd/MM/yyyy mm/dd/yyyy

    public string ConvertMdy(string dmy)
    {
        string[] strArray;
        string mdy;

        // An empty string comes back unchanged; any other input needs at least three
        // slash-separated parts.
        if (dmy == "")
            return dmy;
        strArray = dmy.Split('/');
        // Example: "05/11/2021" gives "11/05/2021"; the year part passes through unchanged.
        mdy = strArray[1] + "/" + strArray[0] + "/" + strArray[2];
        return mdy;
    }

    // Convert function ignoring the time part
    public string DateToMDYDate(string dt)
    {
        string[] strDate;
        // Anything shorter than 8 characters, such as "1/1/21", is treated as no date and gives
        // "".
        if (dt.Length < 8)
            return "";
        // Any time part after the first space is dropped first. Example: "25/12/2020 10:30" gives
        // "12/25/2020".
        if (dt.IndexOf(' ') > 0)
            dt = dt.Substring(0, dt.IndexOf(' '));
        strDate = dt.Split('/');

        return (strDate[1] + "/" + strDate[0] + "/" + strDate[2]);
    }

    // function IsDate checks whether date in the string is
    // valid date and returns bool accordingly.
    public bool IsDate(string sDate)
    {
        string[] amSplitDate;

        // Input is read as day/month/year. A blank string is never a date.
        if (sDate.Trim() == "")
            return false;

        // Only the text before the first space is checked, so a trailing time part is ignored.
        if (sDate.IndexOf(' ') > 0)
            sDate = sDate.Substring(0, sDate.IndexOf(' '));


        amSplitDate = sDate.Split('/');

        // Exactly three parts are needed; "2020-12-25" splits into one part and fails here.
        if (amSplitDate.GetLength(0) != 3)
            return false;

        DateTime dt;
        bool result = true;
        try
        {
            // The DateTime constructor throws for an impossible date, and the catch turns that
            // into false. StringToInt gives 0 for non-numeric text, which also throws. Examples:
            // "31/02/2020" is false, "29/02/2020" is true.
            dt = new DateTime(StringToInt(amSplitDate[2]), StringToInt(amSplitDate[1]), StringToInt(amSplitDate[0]));
        }
        catch
        {
            result = false;
        }

        return result;
    }

    // function SubString returns a substring without exception. 

    public string SubString(string str, int nStartPos, int nLength)
    {
        // A start past the last character gives "" instead of throwing.
        if (nStartPos > str.Length - 1)
            return "";
        else
            if ((nStartPos + nLength) > str.Length)
                return str.Substring(nStartPos);
        // A length that runs past the end is cut to the rest of the string. Example: ("abc", 1, 5)
        // gives "bc", and ("abc", 3, 1) gives "".
        return str.Substring(nStartPos, nLength);
    }


    // check time_stamp 
    public bool CheckTimeStamp(string tableName, int rowId)
    {
        DataTable dt = new DataTable();
        int numRows;
        string sqlCommand;

        // time_stamp is a SQL rowversion column; converting it to int gives the number that
        // callers pass as rowId.
        sqlCommand = "Select Count(*) as cnt from " + tableName + " where Convert(int, time_stamp) = " + rowId.ToString();
        dt = GetData(sqlCommand);

        // COUNT(*) always returns one row, so Rows[0][0] exists. The method returns true when any
        // row still carries that rowversion.
        numRows = Convert.ToInt32(dt.Rows[0][0].ToString());
        if (numRows == 0)
        {
            return false;
        }
        return true;
    }
    // check duplicate entries 
    public bool CheckExisting(string tableName, string condition, string addFlag, int rowId)
    {
        string sqlCommand;
        // condition is put into the WHERE clause as written, so callers pass complete SQL such as
        // "Code = 'A1'".
        sqlCommand = "Select Count(*) as cnt from " + tableName + " where " + condition;
        if (addFlag == "Edit")
            sqlCommand = sqlCommand + " and convert(int,time_stamp) <> " + rowId.ToString();
        if (ExecuteScalar(sqlCommand) > 0)
        {
            return true;
        }
        return false;
    }
    public bool CheckExisting(SqlConnection sqlCon, string tableName, string condition, string addFlag, int rowId)
    {
        string sqlCommand;
        // Builds the same count query as the overload above and runs it through ExecuteScalar,
        // which opens its own connection from configuration.
        sqlCommand = "Select Count(*) as cnt from " + tableName + " where " + condition;
        if (addFlag == "Edit")
            sqlCommand = sqlCommand + " and convert(int,time_stamp) <> " + rowId.ToString();
        if (ExecuteScalar(sqlCommand) > 0)
        {
            return true;
        }
        return false;
    }

    // is Decimal no

    public bool IsDecimal(string Value)
    {
        decimal dec;
        // TryParse uses the current culture, so "1,5" may or may not count as a number depending
        // on the machine settings.
        if (decimal.TryParse(Value, out dec))
        {
            return true;
        }
        else
        {
            return false;
        }

    }


    // Check Value is PhoneNo
    public bool IsPhoneNo(string Value)
    {
        // Accepts up to 16 characters made only of digits and '+', in any position. Example:
        // "+919876543210" is true, while "98765-43210" is false because of the hyphen.
        string PhoneNo = Value.Trim();
        if (!string.IsNullOrEmpty(PhoneNo))
        {
            if (PhoneNo.Length > 16)
                return false;

            foreach (char ch in PhoneNo)
            {
                if ((ch < '0' || ch > '9') && ch != '+')
                    return false;

            }
            return true;
        }
        else
        {
            return false;
        }
    }

    // check column exist in a data table
    public bool IsColumnInTable(DataTable dtPara, string columnName)
    {
        for (int i = 0; i < dtPara.Columns.Count; i++)
        {
            // Column names are compared without regard to case. Example: "Name" matches a column
            // named "NAME".
            if (dtPara.Columns[i].ColumnName.ToLower() == columnName.ToLower())
                return true;
        }
        return false;
    }

    // converts string to decimal 
    public decimal StringToDecimal(string Value)
    {
        // Only digits, '.' and '-' are allowed; any other character, including spaces or a
        // thousands separator, gives 0.
        if (Value != "")
        {
            foreach (char c in Value)
            {
                if ((c < '0' || c > '9') && c != '.' && c != '-')
                    return 0;
            }
            decimal result;
            // TryParse leaves result at 0 when the text passes the character check but still is
            // not a number, such as "1.2.3" or "--5".
            decimal.TryParse(Value, out result);
            return result;
        }
        else
            return 0;
    }

    // converts string to int 
    public int StringToInt(string Value)
    {
        // Unlike StringToDecimal, the value is trimmed first, so " 12 " gives 12.
        Value = Value.Trim();
        if (Value == "")
            return 0;
        else
        {
            foreach (char c in Value)
            {
                // '.' passes this check but int.TryParse rejects it, so "12.5" gives 0 rather than
                // 12.
                if ((c < '0' || c > '9') && c != '.' && c != '-')
                    return 0;
            }
            int result;
            int.TryParse(Value, out result);
            return result;
        }
    }
    // Converts String to PhoneNo
    public String StringToPhoneNo(string Value)
    {
        // Hyphens are removed before checking, so "98-765" is tested as "98765".
        Value = Value.Trim().Replace("-", "");

        if (Value != "")
        {
            foreach (char c in Value)
            {
                if ((c < '0' || c > '9'))
                    return String.Empty;
            }
            // Going through decimal drops leading zeros. Example: "0-98765" becomes "098765" and
            // then "98765".
            return Convert.ToDecimal(Value).ToString().Replace("-", "");
        }
        else
            return String.Empty;
    }

    // converts string/number to bool
    public String StringToBool(string Value)
    {
        Value = Value.Trim();
        if (Value != "")
        {
            // "0" and "1" are returned as they are, "true" and "false" in any case map to "1" and
            // "0", and anything else, including blank, gives "0".
            if (Value == "0" || Value == "1") { return Value; }
            else if (Value.ToLower() == "true") { return "1"; }
            else if (Value.ToLower() == "false") { return "0"; }
        }
        return "0";
    }


    public bool ConvertToBool(string Value)
    {
        // Null, blank and unrecognized text all give false; only "1" or "true" in any case give
        // true.
        if(Value == null)
            return false;

        Value = Value.Trim();
        if (Value != "")
        {

            if (Value.ToLower() == "true" || Value == "1") { return true; }
            else if (Value.ToLower() == "false" || Value == "0") { return false; }
        }
        return false;
    }

    //Converts a HEX string to an integer.
    public int HexToInt(string hexValue)
    {
        // AllowHexSpecifier takes bare hex digits without a "0x" prefix. Example: "FF" gives 255,
        // and "FFFFFFFF" gives -1 because the bits fill an Int32.
        return Int32.Parse(hexValue, System.Globalization.NumberStyles.AllowHexSpecifier);
    }

    // generate the autogenerated character (slno) from numeric value
    public string CharSlNo(int value, int length)
    {
        string temp = value.ToString();
        // Left-pads with zeros up to length; a value that is already as long or longer is not cut.
        // Examples: CharSlNo(7, 3) gives "007", and CharSlNo(1234, 3) gives "1234".
        for (int i = temp.Length; i < length; i++)
        {
            temp = "0" + temp;
        }
        return temp;
    }

    // sorting data table
    public DataTable SortDataTable(DataTable dt, string field)
    {
        //Sort the obtained records.
        DataView view = new DataView(dt);
        // field is a DataView sort expression, such as "Name" or "Amount DESC, Name".
        view.Sort = field;
        DataTable tblSort = new DataTable();
        // ToTable copies the rows in view order into a new table, so the input table is left as it
        // was.
        tblSort = view.ToTable();
        return tblSort;
    }


    // generate New No or Receipt Id or Star No
    public int GenerateNewRecId(string tableName, string fieldName)
    {
        DataTable dtRecords = new DataTable();


        try
        {
            // The next number is the current maximum plus one. The query and any insert that
            // follows are separate round trips.
            dtRecords = GetData("Select Max(" + fieldName + ") as MaxNo from " + tableName);
            // MAX over an empty table returns NULL, which shows up as "", so numbering starts at
            // 1. Example: a maximum of 41 gives 42.
            if (dtRecords.Rows[0][0].ToString() == "") { return 1; }
            return (Convert.ToInt32(dtRecords.Rows[0][0].ToString()) + 1);
        }
        catch (Exception ex) { throw new Exception("Error: " + ex.Message, ex); }
    }

    //  filter data table
    public DataTable FilterRecords(DataTable dtRecords, string filterCondition)
    {
        // Clone copies only the schema, so the result starts empty with the same columns.
        DataTable dtFiltered = dtRecords.Clone();
        // Select filters with DataTable expression syntax, such as "Qty > 0", not SQL.
        DataRow[] drRecords = dtRecords.Select(filterCondition);
        foreach (DataRow dr in drRecords)
            dtFiltered.ImportRow(dr);
        return dtFiltered;
    }

    //  filter data table
    public DataTable FilterRecords(DataTable dtRecords, string filterCondition, string sortExpression)
    {
        DataTable dtFiltered = dtRecords.Clone();
        DataRow[] drRecords = dtRecords.Select(filterCondition, sortExpression);
        foreach (DataRow dr in drRecords)
            dtFiltered.ImportRow(dr);
        return dtFiltered;
    }

    //  add Identity column to data table
    public DataTable addIdentityColumn(DataTable dtPara, string columnName, int seed, int increment)
    {
        // Columns.Add with only a name creates a string column, and SetOrdinal(0) moves it to the
        // front, so the numbers are stored as text in the first column.
        dtPara.Columns.Add(columnName).SetOrdinal(0);
        // Row i - 1 gets the value i. With seed 1 and increment 1 on 3 rows the values are 1, 2,
        // 3; with seed 2 and increment 2 only rows 1 and 3 get 2 and 4, and the others stay null.
        for (int i = seed; i <= dtPara.Rows.Count; i += increment)
            dtPara.Rows[i - 1][0] = i;
        
        return dtPara;
    }

    //  add Identity column to data table with intial value 1
    public DataTable addIdentityColumn(DataTable dtPara)
    {
        // Numbers the rows 1, 2, 3 … in a new leading column named "SrNo".
        return addIdentityColumn(dtPara, "SrNo", 1, 1);
      }

    //  add Identity column to data table with intial value 1
    public DataTable addIdentityColumn(DataTable dtPara, string columnName)
    {
        return addIdentityColumn(dtPara, columnName, 1, 1);
    }

    // dynamic SQL INSERT Generator function.
    // It generates SQL INSERT statements from a data table.
    public void InsertSubRecords(string dbTableName, DataTable dtSubRecords, string condition, string primaryFieldName, string primaryValue)
    {
        string tableFields, tableValues, tableString, colValue;
        string columnValue = "";
        tableString = "";
        tableValues = "";
        colValue = "";
        tableFields = "";
        // Only rows matching condition (DataTable expression syntax) are inserted; FilterRecords
        // returns a copy, so the caller's table is not changed.
        dtSubRecords = FilterRecords(dtSubRecords, condition);
        if (primaryFieldName != "")
        {
            // The optional primary field comes first in the column list, before the table's own
            // columns, to match primaryValue being first in each VALUES list.
            tableFields = "[" + primaryFieldName + "]";

        }
        for (int i = 0; i < dtSubRecords.Columns.Count; i++)
        {
            if (tableFields == "")
                tableFields = "[" + dtSubRecords.Columns[i].ColumnName + "]";
            else
                tableFields = tableFields + ", [" + dtSubRecords.Columns[i].ColumnName + "]";
        }
        for (int j = 0; j < dtSubRecords.Rows.Count; j++)
        {
            tableValues = "";
            if (primaryValue != "")
                tableValues = primaryValue;
            for (int k = 0; k < dtSubRecords.Columns.Count; k++)
            {
                columnValue = dtSubRecords.Rows[j][k].ToString();
                // The switch goes by the column's .NET type name, so types not listed here, such
                // as Boolean, fall to the default case.
                switch (dtSubRecords.Columns[k].DataType.ToString())
                {
                    case "System.Int16":
                    case "System.Int32":
                    case "System.Int64":
                    case "System.Decimal":
                        // Numeric values go in without quotes; an empty (DBNull) value becomes 0
                        // rather than NULL.
                        if (columnValue == "")
                        { colValue = "0"; }
                        else
                            colValue = columnValue;
                        break;
                    case "System.String":
                        if (columnValue == "")
                        { colValue = "''"; }
                        else
                            colValue = "'" + SqlText(columnValue) + "'";
                        break;
                    case "System.DateTime":
                        if (columnValue == "")
                        {

                            // SqlDateTime.Null gives the text "Null", which SQL Server reads as
                            // the NULL keyword.
                            System.Data.SqlTypes.SqlDateTime nullVal = System.Data.SqlTypes.SqlDateTime.Null;
                            colValue = nullVal.ToString();
                        }
                        else
                            colValue = "'" + DateTime.Parse(columnValue).ToString("MM/dd/yyyy") + "'";
                        break;
                    default:
                        // Other types are quoted through SqlText, and an empty value becomes NULL.
                        if (columnValue == "")
                        { colValue = "NULL"; }
                        else
                            colValue = "'" + SqlText(columnValue) + "'";
                        break;
                }
                if (tableValues == "")
                    tableValues = colValue;
                else
                    tableValues = tableValues + "," + colValue;
            }
            // Each row gets its own INSERT, sent through ExecuteCommand on a new connection, so
            // rows before a failure stay inserted.
            tableString = "insert into [" + dbTableName + "] (" + tableFields + ") Values (" + tableValues + ")";
            ExecuteCommand(tableString);
        }
    }

    // Enrcypt

    public string EncryptString(string strString)
    {
        // The text is reversed and each character is replaced by the character whose code is 155
        // minus its own. The mapping undoes itself, so EncryptString(EncryptString(s)) returns s.
        // Example: "ab" reverses to "ba", 'b' (98) becomes '9' (57) and 'a' (97) becomes ':' (58),
        // giving "9:".
        string strReversed = ReverseString(strString);
        string strTEMP = "";
        foreach (char c in strReversed)
            strTEMP = strTEMP + ((char)(155 - c));
        return strTEMP;
    }

    // ReverseString

    public string ReverseString(string strString)
    {
        int length = strString.Length;
        char[] vRevString = new char[length];
        for (int i = 0; i < length; i++)
        {
            // Fills the array from the end of the input; an empty string gives an empty string.
            vRevString[i] = strString[length - 1 - i];
        }
        return new string(vRevString);
    }

    public bool IsTableExist(string tableName)
    {
        // sys.tables lists user tables in the current database; the name is matched with no schema
        // qualifier.
        int numRows = ExecuteScalar("select count(name) from sys.Tables where name='" + SqlText(tableName) + "'");
        if (numRows > 0)
            return true;
        return false;
    }

    // Finger Print

    private static int UniqueQueryId = 0;

    /// <summary>
    /// Caches the fingerprint for the process lifetime so that the WMI queries run only once. If
    /// every source returns empty, the cache stays empty and the next call queries again.
    /// </summary>
    private static string fingerPrint = string.Empty;

    //Create a fingerprint based on multiple properties of Process and Mainboard.

    public static string FingerPrint()
    {
        if (string.IsNullOrEmpty(fingerPrint))
        {
            fingerPrint = getId();
        }
        return fingerPrint;
    }

    /// <summary>
    /// Returns the first value of wmiProperty among instances of wmiClass whose wmiMustBeTrue
    /// property reads "True". Reading a property that is null throws inside the try, and that
    /// instance is skipped.
    /// </summary>
    private static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
    {
        string result = "";
        System.Management.ManagementClass mc = new System.Management.ManagementClass(wmiClass);
        System.Management.ManagementObjectCollection moc = mc.GetInstances();
        foreach (System.Management.ManagementObject mo in moc)
        {
            if (mo[wmiMustBeTrue].ToString() == "True")
            {
                //Only get the first one
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Returns wmiProperty from the first instance of wmiClass that has a non-null value; failing
    /// instances are skipped, and "" means none had one.
    /// </summary>
    private static string identifier(string wmiClass, string wmiProperty)
    {
        string result = "";
        System.Management.ManagementClass mc = new System.Management.ManagementClass(wmiClass);
        System.Management.ManagementObjectCollection moc = mc.GetInstances();
        foreach (System.Management.ManagementObject mo in moc)
        {
            //Only get the first one
            if (result == "")
            {
                try
                {
                    result = mo[wmiProperty].ToString();
                    break;
                }
                catch
                {
                }
            }
        }
        return result;
    }


    //Return a hardware identifier
    private static string getId()
    {
        // Sources are tried in order: processor UniqueId, then ProcessorId, then BIOS serial and
        // version, then baseboard model, name and serial, then disk signature. A later source is
        // used only when the whole earlier one is empty.
        string _tempId = identifier("Win32_Processor", "UniqueId");
        if (_tempId == "")  //If no UniqueID, use ProcessorID
        {
            _tempId = identifier("Win32_Processor", "ProcessorId");

            if (_tempId == "")  //If no ProcessorId, use BIOS, Motherboard or Drive
            {
                // Joined pieces count as found if any one of them is non-empty.
                _tempId = identifier("Win32_BIOS", "SerialNumber") + identifier("Win32_BIOS", "Version");
                if (_tempId == "")
                {
                    _tempId = identifier("Win32_BaseBoard", "Model") + identifier("Win32_BaseBoard", "Name") + identifier("Win32_BaseBoard", "SerialNumber");
                    if (_tempId == "")
                    {
                        _tempId = identifier("Win32_DiskDrive", "Signature");
                    }
                }
            }
        }

        return _tempId;
    }


    //Converts a string into an MD5 hash
    public string GetHash(string s)
    {

        // ASCIIEncoding replaces any non-ASCII character with '?', so inputs that differ only in
        // such characters hash the same.
        MD5 sec = new MD5CryptoServiceProvider();
        ASCIIEncoding enc = new ASCIIEncoding();
        byte[] bt = enc.GetBytes(s);
        // The 16-byte MD5 digest is folded by convertString into 8 hex digits, not the usual 32.
        return convertString(sec.ComputeHash(bt));
    }

    //Fold the hash bytes pairwise into hex digits grouped by hyphens.
    private static string convertString(byte[] bt)
    {
        string s = string.Empty;

        // The loop takes bytes in pairs, so the input length has to be even, as the 16 bytes of
        // MD5 are.
        for (int i = 0; i < bt.Length; i += 2)
        {
            byte b1 = bt[i];
            byte b2 = bt[i + 1];
            int total = b1 + b2;
            // Keeps the low four bits of the pair's sum. Example: bytes 200 and 100 add to 300,
            // whose low four bits are 12, giving 'C' (65 + 2).
            total &= (15);
            if (total > 9)
                s += (char)((total - 10) + 65);
            else
                s += total;

            if ((i + 2) != bt.Length)
                if ((i + 2) % 4 == 0)
                    s += "-";
        }

        return s;
    }

    // create table
    public void CreateTable(string tableName, string columns)
    {
        // The columns text is SQL column definitions, such as "Id int, Name varchar(50)"; an
        // existing table is left unchanged.
        if (IsTableExist(tableName) == false)
            ExecuteCommand("Create Table " + tableName + "(" + columns + ")");
    }

    // drop table
    public void DropTable(string tableName)
    {
        if (IsTableExist(tableName) == true)
            ExecuteCommand("DROP TABLE " + tableName);
    }

    // rename table
    public void RenameTable(string tableName, string newTableName)
    {
        // sp_rename with 'OBJECT' renames the table in place; nothing happens if the old name is
        // not found.
        if (IsTableExist(tableName) == true)
            ExecuteCommand("SP_RENAME '" + SqlText(tableName) + "','" + SqlText(newTableName) + "','OBJECT'");
    }

    // check column exist
    public bool IsColumnExist(string tableName, string columnName)
    {
        // OBJECT_ID resolves tableName, which may include a schema; a name that does not resolve
        // gives NULL and a count of 0.
        if (ExecuteScalar("SELECT Count(NAME) FROM Sys.Columns WHERE NAME = '" + SqlText(columnName) + "' AND Object_Id = OBJECT_ID(N'" + SqlText(tableName) + "')") > 0)
            return true;
        return false;
    }

    // add column
    public void AddColumn(string tableName, string columnName, string datatype)
    {
        // datatype is raw SQL such as "varchar(20) NULL"; an existing column is not altered.
        if (IsColumnExist(tableName, columnName) == false)
            ExecuteCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + datatype);
    }

    //add column, set default value if any
    public void AddColumn(string tableName, string columnName, string dataType, string value)
    {
        if (IsColumnExist(tableName, columnName) == false)
        {
            if (value == "")
                ExecuteCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + dataType);
            else
                ExecuteCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + dataType + " default " + value);

            // SQL Server applies a default to existing rows only for NOT NULL columns, so existing
            // rows are set by an UPDATE here. That UPDATE adds quotes around value, and it is
            // skipped for datetime columns and for the value "NULL". Example: adding Status with
            // value 0 gives DEFAULT 0 and then Status = '0' on every row.
            if (dataType.ToLower() != "datetime" && value != "NULL")
                if (IsColumnExist(tableName, columnName))
                    ExecuteCommand("UPDATE " + tableName + " SET " + columnName + " = '" + value + "'");
        }
    }

    // modify column
    public void AlterColumn(string tableName, string columnName, string datatype)
    {
        // Only an existing column is altered; datatype replaces the whole column definition.
        if (IsColumnExist(tableName, columnName) == true)
            ExecuteCommand("ALTER TABLE " + tableName + " ALTER COLUMN " + columnName + " " + datatype);
    }

    // drop column
    public void DropColumn(string tableName, string columnName)
    {
        if (IsColumnExist(tableName, columnName) == true)
            ExecuteCommand("ALTER TABLE " + tableName + " DROP COLUMN " + columnName);
    }

    // rename column
    public void RenameColumn(string tableName, string oldColumnName, string newColumnName)
    {
        // sp_rename needs the 'table.column' form with 'COLUMN'; the new name is given without the
        // table prefix.
        if (IsColumnExist(tableName, oldColumnName))
            ExecuteCommand("SP_RENAME '" + SqlText(tableName) + "." + SqlText(oldColumnName) + "','" + SqlText(newColumnName) + "','COLUMN'");
    }

    // check index exist
    public bool IsIndexExist(string tableName, string indexName)
    {
        if (ExecuteScalar("SELECT Count(NAME) FROM Sys.Indexes WHERE NAME = '" + SqlText(indexName) + "' AND Object_Id = OBJECT_ID(N'" + SqlText(tableName) + "')") > 0)
            return true;
        return false;
    }

    // create index
    public void CreateIndex(string indexName, string tableName, string columns)
    {
        // An existing index with the same name is dropped first, so the index always ends up
        // defined by the columns given here.
        if (IsIndexExist(tableName, indexName))
            DropIndex(indexName, tableName);
        ExecuteCommand("CREATE INDEX " + indexName + " ON " + tableName + " (" + columns + ")");
    }

    // drop index
    public void DropIndex(string indexName, string tableName)
    {
        if (IsIndexExist(tableName, indexName) == true)
            ExecuteCommand("DROP INDEX " + tableName + "." + indexName);
    }

    // re / indexing
    public void ReIndex(string indexName, string tableName)
    {
        // A null or empty index name rebuilds every index on the table.
        if (String.IsNullOrEmpty(indexName))
            ExecuteCommand("ALTER INDEX ALL ON " + tableName + " REBUILD ");
        else
            ExecuteCommand("ALTER INDEX " + indexName + " ON " + tableName + " REBUILD ");

    }

    public void ReIndex(string tableName)
    {
        // Rebuilds all indexes on the table.
        ReIndex(null, tableName);

    }

    // check procedure exist
    public bool IsProcedureExist(string procedureName)
    {
        // sys.procedures is matched by name only, in the current database.
        if (ExecuteScalar("SELECT Count(NAME) FROM Sys.Procedures WHERE NAME = '" + SqlText(procedureName) + "'") > 0)
            return true;
        return false;
    }

    // create procedure
    public void CreateProcedure(string procedureName, string arguments, string procedureString)
    {
        if (!IsProcedureExist(procedureName))
            ExecuteCommand("CREATE PROCEDURE " + procedureName + " " + arguments + " AS BEGIN " + procedureString + " END");
    }

    // alter procedure
    public void AlterProcedure(string procedureName, string arguments, string procedureString)
    {
        if (IsProcedureExist(procedureName))
            ExecuteCommand("ALTER PROCEDURE " + procedureName + " " + arguments + " AS BEGIN " + procedureString + " END");
    }

    // drop procedure
    public void DropProcedure(string procedureName)
    {
        if (IsProcedureExist(procedureName))
            ExecuteCommand("DROP PROCEDURE " + procedureName);
    }

    // send Email
    // --------------------------------------------------------------------------------
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, bool isPasswordRequired, string userName, string password)
    {
        // Port and SSL come from the first Company_Setup row. This query is outside the try, so a
        // database failure throws, while mail failures are returned as message text.
        DataTable dt = GetData("Select Top 1 SMTP_Port,Enable_Ssl FROM Company_Setup");
        try
        {
            if (!String.IsNullOrEmpty(emailServer))
            {
                // Lets the operating system choose the TLS version. This setting is process-wide
                // and affects every later web request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

                MailMessage objMailMessage = new MailMessage();
                objMailMessage.To.Add(emailTo);
                objMailMessage.From = new MailAddress(emailFrom);
                objMailMessage.Subject = subject;
                objMailMessage.Body = content;
                objMailMessage.IsBodyHtml = true;

                SmtpClient smtp = new SmtpClient();
                smtp.Host = emailServer;
                // The userName parameter hides the static field of the same name.
                smtp.Credentials = new NetworkCredential(userName, password);

                // A missing Company_Setup row makes Rows[0] throw inside the try, so the caller
                // gets that error text instead of a send.
                if (dt.Rows[0]["Enable_Ssl"] != DBNull.Value && Convert.ToBoolean(dt.Rows[0]["Enable_Ssl"]))
                    smtp.EnableSsl = true;
                // A blank port leaves SmtpClient's default port in place.
                if (dt.Rows[0]["SMTP_Port"].ToString() != "" && dt.Rows[0]["SMTP_Port"] != null)
                    smtp.Port = Convert.ToInt32(dt.Rows[0]["SMTP_Port"]);
                smtp.Send(objMailMessage);
            }
            else
                return "Invalid E-Mail Server";
        }
        catch (Exception ex)
        {
            // All failures, including a bad address format, come back as text; callers compare the
            // result with the success message.
            return ex.Message;
        }
        return "E-Mail has been sent successfully.";
    }
    // --------------------------------------------------------------------------------
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, string userName, string password, string smtpPort, bool enableSsl)
    {
        try
        {
            if (!String.IsNullOrEmpty(emailServer))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

                MailMessage objMailMessage = new MailMessage();
                objMailMessage.To.Add(emailTo);
                objMailMessage.From = new MailAddress(emailFrom);
                objMailMessage.Subject = subject;
                objMailMessage.Body = content;
                objMailMessage.IsBodyHtml = true;

                SmtpClient smtp = new SmtpClient();
                smtp.Host = emailServer;
                smtp.Credentials = new NetworkCredential(userName, password);
                if (enableSsl)
                    smtp.EnableSsl = true;
                // A blank port means 587; any other text has to be a whole number or Convert
                // throws, and that is returned as a message.
                if (smtpPort.Trim() == "")
                    smtp.Port = 587;
                else
                    smtp.Port = Convert.ToInt32(smtpPort);

                smtp.Send(objMailMessage);
            }
            else
                return "Invalid E-Mail Server";
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        return "E-Mail has been sent successfully.";
    }

    // --------------------------------------------------------------------------------
    public string SendMail(string emailTo, string emailCc, string emailFrom, string subject, string content, string[] emailAttachement, string emailServer, string userName, string password, string smtpPort, bool enableSsl)
    {
        try
        {
            if (!String.IsNullOrEmpty(emailServer))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;


                MailMessage objMailMessage = new MailMessage();
                // To.Add and CC.Add accept several addresses separated by commas.
                objMailMessage.To.Add(emailTo);
                if (!string.IsNullOrEmpty(emailCc))
                    objMailMessage.CC.Add(emailCc);
                objMailMessage.From = new MailAddress(emailFrom);
                objMailMessage.Subject = subject;
                objMailMessage.Body = content;
                if (emailAttachement != null)
                {
                    foreach (string file in emailAttachement)
                    {
                        // Each entry is a file path; a missing file throws here and the error text
                        // is returned.
                        objMailMessage.Attachments.Add(new Attachment(file));

                    }
                }
                objMailMessage.IsBodyHtml = true;
                SmtpClient smtp = new SmtpClient();
                smtp.Host = emailServer;
                smtp.Credentials = new NetworkCredential(userName, password);
                if (enableSsl)
                    smtp.EnableSsl = true;
                if (smtpPort.Trim() == "")
                    smtp.Port = 587;
                else
                    smtp.Port = Convert.ToInt32(smtpPort);

                try
                {
                    smtp.Send(objMailMessage);
                }
                finally
                {
                    // Disposing the attachments releases their file handles even when Send throws,
                    // so the files can be moved or deleted afterwards.
                    objMailMessage.Attachments.Dispose();
                }
            }
            else
                return "Invalid E-Mail Server";
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        return "E-Mail has been sent successfully.";
    }

    public void generateEMailLog(string fromEMail, string toEmail, string emailSubject, string emailMessage, string Status)
    {
        // One log row is written per comma-separated recipient; empty entries are skipped and the
        // others are not trimmed.
        string[] emailArray = toEmail.Split(',');
        string sql = string.Empty;

        for (int i = 0; i < emailArray.Length; i++)
        {
            if (!string.IsNullOrEmpty(emailArray[i]))
            {
                // All INSERTs are joined with semicolons into one batch and sent in a single
                // ExecuteCommand call.
                sql = sql +
                        "INSERT INTO Ticket_Response_Log(" +
                        "Log_Date," +
                        "From_Email," +
                        "To_EMail," +
                        "Subject," +
                        "EMail_Message," +
                        "Status)" +
                        "Values(GetDate()," +
                        "'" + SqlText(fromEMail) + "'," +
                        "'" + SqlText(emailArray[i]) + "',";
                sql = sql +
                        "'" + SqlText(emailSubject) + "',";
                sql = sql +
                        "'" + SqlText(emailMessage) + "'," +
                        "'" + SqlText(Status) + "');";
            }
        }
        // An input without any recipient sends nothing to the database.
        if (sql != string.Empty)
            ExecuteCommand(sql);
    }


    // bulk SMS
    public string SendSMS(string APIString, string phoneNo, string SMS)
    {
        string result = string.Empty;
        StreamReader objReader = null;
        try
        {
            if (string.IsNullOrEmpty(APIString) || string.IsNullOrEmpty(phoneNo))
                result = "Invalid API String or Phone No";
            else
            {
                // APIString is a format string: {0} receives the phone number and {1} the
                // URL-escaped message. Braces elsewhere in it have to be doubled for
                // string.Format.
                string sendURL = string.Format(APIString,phoneNo,Uri.EscapeDataString(SMS));

                HttpWebRequest objWebRequest = (HttpWebRequest)WebRequest.Create(sendURL);
                // A plain GET request; an HTTP error status throws WebException, which the catch
                // turns into message text.
                HttpWebResponse objWebResponse = (HttpWebResponse)objWebRequest.GetResponse();
                objReader = new StreamReader(objWebResponse.GetResponseStream());

                result = objReader.ReadToEnd();
                // Any response containing "sent" in any case is reported as success; otherwise the
                // gateway's raw response is returned.
                if (result.ToLower().Contains("sent"))
                    result = "SMS has been sent successfully.";

            }

        }
        catch (Exception ex)
        {
            result =  ex.Message;
        }
        finally
        {
            // Closing the reader also closes the response stream.
            if (objReader != null)
                objReader.Close();
        }
        return result;
    }
    // SMS with schedule
    public string SendSMS(string APIString, string phoneNo, string SMS, string scheduleDateTime)
    {
        string result = string.Empty;
        StreamReader objReader = null;
        try
        {
            if ( string.IsNullOrEmpty(APIString) || string.IsNullOrEmpty(phoneNo))
                result = "Invalid API String or Phone No";
            else
            {
                // Same as the overload above, with scheduleDateTime placed in {2} as it is, not
                // escaped.
                string sendURL = string.Format(APIString, phoneNo, Uri.EscapeDataString(SMS),scheduleDateTime);

                HttpWebRequest objWebRequest = (HttpWebRequest)WebRequest.Create(sendURL);
                HttpWebResponse objWebResponse = (HttpWebResponse)objWebRequest.GetResponse();
                objReader = new StreamReader(objWebResponse.GetResponseStream());

                result = objReader.ReadToEnd();
                if (result.ToLower().Contains("sent"))
                    result = "SMS has been sent successfully.";

            }

        }
        catch (Exception ex)
        {
            result =  ex.Message;
        }
        finally
        {
            if (objReader != null)
                objReader.Close();
        }
        return result;
    }
    // generate sms log
    public void generateSMSLog(string phoneNo, string smsMessage, string DeliveryStatus, string userId, string pid)
    {
        // Like generateEMailLog, one row per non-empty comma-separated number, sent as a single
        // batch.
        string[] phoneArray = phoneNo.Split(',');
        string sql = string.Empty;

        for (int i = 0; i < phoneArray.Length; i++)
        {
            if (!string.IsNullOrEmpty(phoneArray[i]))
                sql = sql +
                        "INSERT INTO SMS_Log(" +
                                "Log_Date," +
                                "Phone_No," +
                                "SMS_Message," +
                                "Delivery_Status," +
                                "User_Name," +
                                "Pid) " +
                        "Values(GetDate()," +
                                "'" + SqlText(phoneArray[i]) + "'," +
                                "'" + SqlText(smsMessage) + "'," +
                                "'" + SqlText(DeliveryStatus) + "'," +
                                "'" + SqlText(userId) + "'," +
                                "'" + SqlText(pid) + "');";
        }
        if (sql != string.Empty)
            ExecuteCommand(sql);
    }

    // first letter to upper
    public string FirstLetterToUpper(string input)
    {
        string result = string.Empty;
        // Words are split on single spaces; empty pieces from repeated spaces are dropped, and the
        // words are joined again with one space.
        string[] splitValue = input.Split(' ');

        foreach (string value in splitValue)
        {
            if (!string.IsNullOrEmpty(value.Trim()))
            {
                if (!string.IsNullOrEmpty(result))
                    result += " ";
                if (value.Length < 1)
                    result += value.ToUpper();
                else
                    result += value.Trim().Substring(0, 1).ToUpper() + value.Trim().Substring(1).ToLower();
            }
        }
        return result;
    }
    //get table schema
    public DataTable getTableSchema(string tableName)
    {
        // Same empty-result trick as GetSchema, run through GetData.
        return GetData("SELECT * FROM " + tableName + " WHERE 1 = 2");
    }

    // get column names of a table
    public string getColumns(string tableName)
    {
        string result = string.Empty;
        DataTable dt = getTableSchema(tableName);
        for (int i = 0; i < dt.Columns.Count; i++)
            result += (result == string.Empty ? dt.Columns[i].ColumnName : "," + dt.Columns[i].ColumnName);
        return result;
    }

    // remove html tags
    // -------------------------------------------
    public string StripTags(string HTML)
    {
        //Regular expression to remove html tags
        Regex pattern = new Regex("<[^>]*>");
        // Removes every run from '<' to the next '>', leaving text and entities as they are.
        // Example: "<b>Hi</b> &amp;" gives "Hi &amp;".
        return pattern.Replace(HTML, "");
    }

    // is ping
    // --------------------------

    public bool isPing(string ipToPing)
    {
        Ping pinger = new Ping();

        PingReply reply;
        bool flag = false;
        if (!string.IsNullOrEmpty(ipToPing))
        {
            // Send blocks until the reply or the default timeout; an unresolvable host throws, and
            // that exception reaches the caller.
            reply = pinger.Send(ipToPing);

            if (reply.Status == IPStatus.Success)
                flag = true;
        }

        return flag;


    }
    // get master Id
    public string GetMasterId(string ProcessId, string PhoneNo)
    {
        string sp = " ";
        String condition = "";
        string masterId = "";
        string phoneText = SqlText(PhoneNo);

        // ProcessId is put into the table name, so each process has its own Process_{id}_Master
        // table; this first lookup matches only the Phone_No column.
        masterId = ExecuteScalarString("SELECT Master_Id FROM Process_" + ProcessId + "_Master WHERE Phone_No ='" + phoneText + "'");
        // ExecuteScalarString gives "" when nothing matches, and StringToInt turns that into 0,
        // which starts the wider search.
        if (StringToInt(masterId) == 0)
        {
            DataTable dtPhoneField = GetData("SELECT Field_Name FROM Process_Master WHERE Pid = " + ProcessId + " AND Field_Type = 'Phone No'");
            for (int i = 0; i < dtPhoneField.Rows.Count; i++)
            {
                // Adds an OR test for every column that Process_Master lists with type 'Phone No'
                // for this process, so a number stored in any phone field is found.
                condition = condition + " OR " + dtPhoneField.Rows[i][0].ToString() + " = '" + phoneText + "'";
            }

            // One batch either returns the first matching Master_Id or inserts a new master row
            // and returns its new identity through SCOPE_IDENTITY, so the caller always gets an
            // id.
            sp = " if((SELECT COUNT(Master_Id) FROM Process_" + ProcessId + "_Master WHERE Phone_No = '" + phoneText + "' " + condition + " )>0) " +
                    "    SELECT TOP 1 Master_Id FROM Process_" + ProcessId + "_Master WHERE Phone_No = '" + phoneText + "' " + condition + " " +
                    "else " +
                    "     begin " +
                    "        INSERT INTO Process_" + ProcessId + "_Master(Phone_No,SAN_InsertDate,SAN_FileName) VALUES('" + phoneText + "',GETDATE(),'Incoming Call') " +
                    "        SELECT SCOPE_IDENTITY()\t" +
                    "     end    ";

            masterId = ExecuteScalarString(sp);

        }
        return masterId;
    }

    // sec to hour
    public string SecToHour(int ilpSeconds)
    {
        bool llNeg = false;
        // Formats a second count as HH:MM:SS. Zero gives "00:00:00".
        if (ilpSeconds == 0)
            return "00:00:00";

        if (ilpSeconds < 0)
        {
            llNeg = true;
            // A negative count is formatted from its absolute value, with "-" in front.
            ilpSeconds = ilpSeconds * -1;
        }

        // Example: 3725 seconds gives 1 hour, 125 seconds left, 2 minutes and 5 seconds, so
        // "01:02:05".
        int Hours = ilpSeconds / 3600;
        int Minutes = ilpSeconds - (Hours * 3600);
        if (Minutes < 0)
        {
            Minutes = 0;
        }
        else
        {
            Minutes = Minutes / 60;
        }
        int Seconds = ilpSeconds - (Hours * 3600) - (Minutes * 60);

        // CharSlNo pads to at least two digits without cutting, so 360000 seconds gives
        // "100:00:00".
        return (llNeg ? "-" : "") + CharSlNo(Hours, 2) + ":" + CharSlNo(Minutes, 2) + ":" + CharSlNo(Seconds, 2);
    }

    public bool IsMobileNo(string Value)
    {
        // StringToDecimal turns non-numeric text into 0 and drops leading zeros. Example:
        // "09876543210" becomes "9876543210".
        string mobileNo = StringToDecimal(Value.Trim()).ToString();
        if (!string.IsNullOrEmpty(mobileNo))
        {
            if (mobileNo.Length > 10)
                return false;

            // Counts as a mobile number when the number has at most 10 characters and starts with
            // 7, 8 or 9; "0" from non-numeric input fails here.
            if (mobileNo.Substring(0, 1) == "9" || mobileNo.Substring(0, 1) == "8" || mobileNo.Substring(0, 1) == "7")
                return true;
            else
                return false;
        }
        else
        {
            return false;
        }
    }

    // Convert time to seconds
    // ------------------------------------------------------
    public int HourToSec(string strTime)
    {
        int nSec = 0;
        // Reverses SecToHour for non-negative values: "01:02:05" gives 3725. The input needs three
        // colon-separated parts.
        if (strTime != "00:00:00" && strTime != "")
        {

            string[] strSplitTime = strTime.Split(':');
            // "00" parts are skipped, and each other part goes through Convert.ToInt32, so a
            // non-numeric part throws.
            if (strSplitTime[0] != "00")
                nSec += Convert.ToInt32(strSplitTime[0]) * 60 * 60;
            if (strSplitTime[1] != "00")
                nSec += Convert.ToInt32(strSplitTime[1]) * 60;
            if (strSplitTime[2] != "00")
                nSec += Convert.ToInt32(strSplitTime[2]);
            return nSec;
        }
        else
            return nSec;
    }
    
    // Insert Ticket Log
    //-------------------------------------------
    public void TicketActionLog(int iTicket_Id, int iLogin_Id, string sLog_Action, string sAction_Detail)
    {
        // The ticket and login ids go in as numbers, and the two text fields are escaped with
        // SqlText.
        ExecuteCommand("INSERT INTO TMS_Ticket_Log(Log_Date,Ticket_Id,Login_Id,Log_Action,Action_Detail) Values(GETDATE()," + iTicket_Id + "," + iLogin_Id + ",'" + SqlText(sLog_Action) + "','" + SqlText(sAction_Detail) + "')");
    }
    

    public bool StringToBoolean(string Value)
    {
        // Only "1" or "true" in any case, ignoring surrounding spaces, give true; every other
        // value gives false.
        if (Value.Trim() == "1" || Value.Trim().ToLower() == "true")
        { return true; }
        else
        { return false; }
    }

}
