using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace CyriLix.Tests
{
    /// <summary>
    /// The StandIns constructor argument comes from xUnit's collection fixture, since this class
    /// declares no class fixture. All classes in the "StandIns" collection share one instance and
    /// do not run in parallel with each other.
    /// </summary>
    [Collection("StandIns")]
    public class FunctionClassTests
    {
        readonly StandIns standIns;
        /// <summary>
        /// xUnit builds a new test class object for each test, so every test gets its own
        /// FunctionClass.
        /// </summary>
        readonly FunctionClass db = new FunctionClass();

        public FunctionClassTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        // a new table of records with a time_stamp, as the record helpers expect
        void Records(string table)
        {
            // The drop comes first so that a table left over from an earlier run is replaced by an
            // empty one.
            db.DropTable(table);
            db.CreateTable(table, "Rec_Id INT, Name NVARCHAR(50), Joined DATETIME, time_stamp INT");
        }

        [Fact]
        public void DataAccessRunsOnTheConnectionString()
        {
            Records("Data_Test");
            // Two INSERTs are sent as one command and 2 is expected, so the counts of both
            // statements must be added together. The N'' prefix is also passed through.
            Assert.Equal(2, db.ExecuteCommand("INSERT INTO Data_Test(Rec_Id, Name) VALUES(1, N'one'); INSERT INTO Data_Test(Rec_Id, Name) VALUES(2, 'two')"));
            Assert.Equal(2, db.ExecuteCommand("UPDATE Data_Test SET time_stamp = Rec_Id"));
            DataTable rows = db.GetData("SELECT Rec_Id, Name FROM Data_Test ORDER BY Rec_Id");
            // The boxed 2 must be an Int32 for the element comparison to pass, so an INT column
            // has to come back as int and not long.
            Assert.Equal(new object[] { 2, "two" }, rows.Rows[1].ItemArray);
            Assert.Equal(2, db.ExecuteScalar("SELECT COUNT(*) FROM Data_Test"));
            // TOP 1 together with ORDER BY must yield the row with the lowest Rec_Id, "one".
            Assert.Equal("one", db.ExecuteScalarString("SELECT TOP 1 Name FROM Data_Test ORDER BY Rec_Id"));
            using (SqlDataReader reader = db.ExecuteReader("SELECT Name FROM Data_Test WHERE Rec_Id = 2"))
            {
                Assert.True(reader.Read());
                Assert.Equal("two", reader.GetString(0));
            }
            DataTable schema = db.GetSchema("Data_Test");
            // GetSchema is expected to return no rows, only typed columns matching the declared
            // INT, NVARCHAR, DATETIME and INT.
            Assert.Equal(0, schema.Rows.Count);
            Assert.Equal(new[] { typeof(int), typeof(string), typeof(DateTime), typeof(int) }, schema.Columns.Cast<DataColumn>().Select(c => c.DataType));

            // Assert.Throws<Exception> passes only when the exact type is Exception, not a
            // subclass, so failures must be wrapped, keeping the SqlException as InnerException.
            Exception error = Assert.Throws<Exception>(() => db.ExecuteCommand("INSERT INTO No_Such_Table VALUES(1)"));
            Assert.StartsWith("Database Error", error.Message);
            Assert.IsType<SqlException>(error.InnerException);
            Assert.StartsWith("Database Error", Assert.Throws<Exception>(() => db.GetData("SELECT * FROM No_Such_Table")).Message);
        }

        [Fact]
        public void RecordHelpersFindIdsDuplicatesAndInsertSubRecords()
        {
            Records("Record_Test");
            db.AddColumn("Record_Test", "Active", "BIT");
            // On the empty table the first new id is 1. After the inserts below give Rec_Id 4, the
            // next id is 5.
            Assert.Equal(1, db.GenerateNewRecId("Record_Test", "Rec_Id"));
            DataTable sub = new DataTable();
            sub.Columns.Add("Name", typeof(string));
            sub.Columns.Add("Joined", typeof(DateTime));
            sub.Columns.Add("time_stamp", typeof(int));
            sub.Columns.Add("Active", typeof(bool));
            // The apostrophe in D'Souza checks that text values are quoted correctly when
            // sub-records are inserted.
            sub.Rows.Add("D'Souza", new DateTime(2026, 12, 18), 5, false);
            sub.Rows.Add("Ravi", new DateTime(2026, 1, 2), 6, true);
            sub.Rows.Add("Skip", new DateTime(2026, 1, 3), 7, true);
            // The filter "time_stamp < 7" keeps the first two rows, so Skip is not inserted, and
            // each inserted row gets Rec_Id 4.
            db.InsertSubRecords("Record_Test", sub, "time_stamp < 7", "Rec_Id", "4");

            DataTable rows = db.GetData("SELECT Rec_Id, Name, Joined, time_stamp, Active FROM Record_Test ORDER BY time_stamp");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(new object[] { 4, "D'Souza", new DateTime(2026, 12, 18), 5, false }, rows.Rows[0].ItemArray);
            Assert.Equal(5, db.GenerateNewRecId("Record_Test", "Rec_Id"));
            // A record with time_stamp 6 (Ravi) exists and none has 7.
            Assert.True(db.CheckTimeStamp("Record_Test", 6));
            Assert.False(db.CheckTimeStamp("Record_Test", 7));
            Assert.True(db.CheckExisting("Record_Test", "Name = 'Ravi'", "Add", 0));
            // In "Edit" mode the number is matched against time_stamp, so 6 (Ravi's own record) is
            // no duplicate, while 5 (D'Souza) is one.
            Assert.False(db.CheckExisting("Record_Test", "Name = 'Ravi'", "Edit", 6));
            // This overload takes an extra leading argument, passed as null, and is expected to
            // answer like the four-argument form.
            Assert.True(db.CheckExisting(null, "Record_Test", "Name = 'Ravi'", "Edit", 5));
            // The names are expected in table order: the four created columns, then Active, which
            // was added.
            Assert.Equal("Rec_Id,Name,Joined,time_stamp,Active", db.getColumns("Record_Test"));
        }

        [Fact]
        public void SchemaUpkeepChangesTablesColumnsIndexesAndProcedures()
        {
            // The renamed table is dropped too, in case an earlier run stopped before its last
            // step.
            db.DropTable("Upkeep_Renamed");
            db.DropTable("Upkeep_Test");
            db.CreateTable("Upkeep_Test", "Id INT, Name NVARCHAR(20)");
            Assert.True(db.IsTableExist("Upkeep_Test"));
            db.ExecuteCommand("INSERT INTO Upkeep_Test(Id, Name) VALUES(1, 'a')");

            // The default "5" must fill the row already present, which the next line reads back as
            // the int 5.
            db.AddColumn("Upkeep_Test", "Amount", "INT", "5");
            Assert.Equal(5, db.ExecuteScalar("SELECT Amount FROM Upkeep_Test"));
            db.AddColumn("Upkeep_Test", "Note", "NVARCHAR(10)");
            // After the type changes to NVARCHAR, the schema reports string and the stored 5
            // survives as the text "5".
            db.AlterColumn("Upkeep_Test", "Amount", "NVARCHAR(10)");
            Assert.Equal(typeof(string), db.GetSchema("Upkeep_Test").Columns["Amount"].DataType);
            Assert.Equal("5", db.ExecuteScalarString("SELECT Amount FROM Upkeep_Test"));
            db.RenameColumn("Upkeep_Test", "Note", "Remark");
            Assert.True(db.IsColumnExist("Upkeep_Test", "Remark"));
            db.DropColumn("Upkeep_Test", "Remark");
            Assert.False(db.IsColumnExist("Upkeep_Test", "Remark"));

            db.CreateIndex("IX_Upkeep_Name", "Upkeep_Test", "Name");
            Assert.True(db.IsIndexExist("Upkeep_Test", "IX_Upkeep_Name"));
            // ReIndex is called both with an index name and with only the table, to rebuild all of
            // its indexes.
            db.ReIndex("IX_Upkeep_Name", "Upkeep_Test");
            db.ReIndex("Upkeep_Test");
            db.DropIndex("IX_Upkeep_Name", "Upkeep_Test");
            Assert.False(db.IsIndexExist("Upkeep_Test", "IX_Upkeep_Name"));

            db.DropProcedure("Upkeep_Set");
            db.CreateProcedure("Upkeep_Set", "@Name NVARCHAR(20)", "UPDATE Upkeep_Test SET Name = @Name");
            Assert.True(db.IsProcedureExist("Upkeep_Set"));
            // The altered body also sets Id = 2, so finding Name "b" at Id = 2 proves that the new
            // body ran, and not the first one.
            db.AlterProcedure("Upkeep_Set", "@Name NVARCHAR(20)", "UPDATE Upkeep_Test SET Name = @Name, Id = 2");
            // 'b' is passed by position to the one parameter @Name.
            db.ExecuteCommand("EXEC Upkeep_Set 'b'");
            Assert.Equal("b", db.ExecuteScalarString("SELECT Name FROM Upkeep_Test WHERE Id = 2"));
            db.DropProcedure("Upkeep_Set");
            Assert.False(db.IsProcedureExist("Upkeep_Set"));

            db.RenameTable("Upkeep_Test", "Upkeep_Renamed");
            Assert.False(db.IsTableExist("Upkeep_Test"));
            db.DropTable("Upkeep_Renamed");
            Assert.False(db.IsTableExist("Upkeep_Renamed"));
        }

        [Fact]
        public void MailIsSentToTheSmtpServerAndLogged()
        {
            db.ExecuteCommand("DELETE FROM Company_Setup; INSERT INTO Company_Setup(SMTP_Port, Enable_Ssl) VALUES(" + StandIns.SmtpPort + ", 0)");
            string sent = "E-Mail has been sent successfully.";
            Assert.Equal(sent, db.SendMail("agent@crm.test", "crm@crm.test", "First", "<b>one</b>", "127.0.0.1", false, "", ""));
            Assert.Equal(sent, db.SendMail("agent@crm.test", "crm@crm.test", "Second", "two", "127.0.0.1", "", "", StandIns.SmtpPort.ToString(), false));
            Assert.Equal(sent, db.SendMail("agent@crm.test", "lead@crm.test", "crm@crm.test", "Third", "three", null, "127.0.0.1", "", "", StandIns.SmtpPort.ToString(), false));
            Assert.True(StandIns.Wait(() => StandIns.Lines(standIns.Smtp).Count(l => l.StartsWith("Subject: ")) >= 3));
            Assert.Contains("Subject: Third", StandIns.Lines(standIns.Smtp));

            db.ExecuteCommand("DELETE FROM Ticket_Response_Log");
            // Two comma-separated recipients yield two log rows. The apostrophe in the subject is
            // doubled in the SQL literal of the check.
            db.generateEMailLog("crm@crm.test", "a@crm.test,b@crm.test", "It's here", "text", "Sent");
            Assert.Equal(2, db.ExecuteScalar("SELECT COUNT(*) FROM Ticket_Response_Log WHERE Subject = 'It''s here' AND Log_Date IS NOT NULL"));
        }

        [Fact]
        public void SmsIsSentThroughTheGatewayAndLogged()
        {
            string api = "http://127.0.0.1:18085/sms?to={0}&text={1}";
            Assert.Equal("SMS has been sent successfully.", db.SendSMS(api, "9876543210", "hello"));
            Assert.Equal("SMS has been sent successfully.", db.SendSMS(api + "&at={2}", "9876543210", "later", "2026-12-18 10:00"));
            Assert.Contains("SMS to 9876543210 at 2026-12-18 10:00: later", StandIns.Lines(standIns.Gateway));
            // An empty API string or an empty phone number gives the same message, with or without
            // the time argument.
            Assert.Equal("Invalid API String or Phone No", db.SendSMS("", "", "hello"));
            Assert.Equal("Invalid API String or Phone No", db.SendSMS("", "", "hello", ""));
            Assert.Equal("Invalid API String or Phone No", db.SendSMS(api, "", "hello"));

            db.ExecuteCommand("DELETE FROM SMS_Log; DELETE FROM TMS_Ticket_Log");
            // "111,222," has a trailing comma, yet two rows are expected, so the empty piece after
            // it must be skipped.
            db.generateSMSLog("111,222,", "hello", "Sent", "agent1", "1");
            Assert.Equal(2, db.ExecuteScalar("SELECT COUNT(*) FROM SMS_Log WHERE Pid = 1"));
            // The check reads the row back by Ticket_Id 9 and Login_Id 3, the first two arguments.
            db.TicketActionLog(9, 3, "Close", "Closed by agent");
            Assert.Equal("Close", db.ExecuteScalarString("SELECT Log_Action FROM TMS_Ticket_Log WHERE Ticket_Id = 9 AND Login_Id = 3"));
        }

        [Fact]
        public void DateHelpers()
        {
            // Day/month/year input is turned into month/day/year, and a date with only blanks
            // between the slashes gives "".
            Assert.Equal("12/18/2026", db.DateToMDY("18/12/2026"));
            Assert.Equal("", db.DateToMDY(" / / "));
            Assert.Equal("12/18/2026", db.ConvertMdy("18/12/2026"));
            Assert.Equal("12/18/2026", db.DateToMDYDate("18/12/2026 10:30:00"));
            // A date with a two-digit year is rejected with "".
            Assert.Equal("", db.DateToMDYDate("1/2/26"));
            Assert.True(db.IsDate("29/02/2024 10:00"));
            // 2026 is not a leap year, so 29/02/2026 is invalid, while 29/02/2024 with a time is
            // valid. The ISO form is not accepted.
            Assert.False(db.IsDate("29/02/2026"));
            Assert.False(db.IsDate("2026-02-01"));
            Assert.Equal("01:01:01", db.SecToHour(3661));
            // -65 seconds is 1 minute 5 seconds, and the minus sign is put in front of the whole
            // time.
            Assert.Equal("-00:01:05", db.SecToHour(-65));
            Assert.Equal("00:00:00", db.SecToHour(0));
            // 3661 = 3600 + 60 + 1, the inverse of the SecToHour case above. Empty input gives 0.
            Assert.Equal(3661, db.HourToSec("01:01:01"));
            Assert.Equal(0, db.HourToSec(""));
        }

        [Fact]
        public void NumberAndTextHelpers()
        {
            Assert.Equal(-12, db.StringToInt(" -12 "));
            // Surrounding spaces are allowed, but any stray character makes the result 0, and so
            // does a comma as the decimal mark.
            Assert.Equal(0, db.StringToInt("12a"));
            Assert.Equal(1.5m, db.StringToDecimal("1.5"));
            Assert.Equal(0m, db.StringToDecimal("1,5"));
            Assert.True(db.IsDecimal("1.5"));
            // The dash is removed, while "+91 98765" is rejected with "" rather than cleaned.
            Assert.Equal("9876543210", db.StringToPhoneNo("98765-43210"));
            Assert.Equal("", db.StringToPhoneNo("+91 98765"));
            Assert.Equal("1", db.StringToBool("True"));
            // Only "True" (checked case-insensitively by StringToBoolean below) gives "1". "yes"
            // gives "0" and null gives false.
            Assert.Equal("0", db.StringToBool("yes"));
            Assert.True(db.ConvertToBool("1"));
            Assert.False(db.ConvertToBool(null));
            Assert.True(db.StringToBoolean(" TRUE "));
            Assert.True(db.IsPhoneNo("+919876543210"));
            Assert.False(db.IsPhoneNo("98765 43210"));
            Assert.True(db.IsMobileNo("9876543210"));
            // A ten-digit number starting with 6 and an eleven-digit number are both refused as
            // mobile numbers.
            Assert.False(db.IsMobileNo("6876543210"));
            Assert.False(db.IsMobileNo("98765432100"));
            Assert.Equal(255, db.HexToInt("FF"));
            Assert.Equal("007", db.CharSlNo(7, 3));
            // A length running past the end is cut to what is left, and a start beyond the end
            // gives "".
            Assert.Equal("cde", db.SubString("abcde", 2, 10));
            Assert.Equal("", db.SubString("abc", 5, 1));
            Assert.Equal("bc", db.SubString("abcde", 1, 2));
            // Leading, trailing and repeated spaces are removed and each word is capitalised.
            Assert.Equal("Call Centre", db.FirstLetterToUpper("  cALL   centre "));
            Assert.Equal("Hello agent", db.StripTags("<p>Hello <b>agent</b></p>"));
        }

        [Fact]
        public void DataTableHelpers()
        {
            DataTable agents = new DataTable();
            agents.Columns.Add("Name", typeof(string));
            agents.Columns.Add("Calls", typeof(int));
            agents.Rows.Add("Ravi", 5);
            agents.Rows.Add("Asha", 9);
            agents.Rows.Add("Mira", 2);

            // Sorting by Calls is ascending: 2, 5, 9.
            Assert.Equal(new object[] { "Mira", "Ravi", "Asha" }, db.SortDataTable(agents, "Calls").Rows.Cast<DataRow>().Select(r => r["Name"]));
            // Without a sort column the row order is not relied on, so the names are sorted before
            // comparing.
            Assert.Equal(new object[] { "Asha", "Ravi" }, db.FilterRecords(agents, "Calls > 3").Rows.Cast<DataRow>().Select(r => r["Name"]).OrderBy(n => n));
            Assert.Equal(new object[] { "Ravi", "Asha" }, db.FilterRecords(agents, "Calls > 3", "Calls").Rows.Cast<DataRow>().Select(r => r["Name"]));
            Assert.True(db.IsColumnInTable(agents, "calls"));
            Assert.False(db.IsColumnInTable(agents, "Phone"));

            // Copies are passed so that each call adds its column to a fresh table. Numbering is
            // expected as strings starting at "1".
            DataTable numbered = db.addIdentityColumn(agents.Copy());
            Assert.Equal("SrNo", numbered.Columns[0].ColumnName);
            Assert.Equal(new object[] { "1", "2", "3" }, numbered.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal("No", db.addIdentityColumn(agents.Copy(), "No").Columns[0].ColumnName);
            // With the arguments 2 and 2, only the second row gets a number, "2", and the others
            // stay empty.
            Assert.Equal(new object[] { "", "2", "" }, db.addIdentityColumn(agents.Copy(), "Step", 2, 2).Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void EncryptReverseAndHash()
        {
            Assert.Equal("cba", db.ReverseString("abc"));
            // Each character c becomes 155 - c and the order is reversed, so applying it twice
            // gives back the input.
            Assert.Equal(new string(new[] { (char)(155 - 'c'), (char)(155 - 'b'), (char)(155 - 'a') }), db.EncryptString("abc"));
            Assert.Equal("abc", db.EncryptString(db.EncryptString("abc")));
            // The hash is expected as four dash-separated hex bytes, the same for equal input and
            // different for these two names.
            Assert.Matches("^[0-9A-F]{2}-[0-9A-F]{2}-[0-9A-F]{2}-[0-9A-F]{2}$", db.GetHash("agent1"));
            Assert.Equal(db.GetHash("agent1"), db.GetHash("agent1"));
            Assert.NotEqual(db.GetHash("agent1"), db.GetHash("agent2"));
        }

        [Fact]
        public void PingAnswersForThisMachine()
        {
            // The loopback address must answer, and an empty host gives false rather than an
            // exception.
            Assert.True(db.isPing("127.0.0.1"));
            Assert.False(db.isPing(""));
        }
    }
}
