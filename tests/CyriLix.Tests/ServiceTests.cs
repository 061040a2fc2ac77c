/*
 * xUnit tests that drive Service1 against the shared StandIns fixture. Setup empties the tables
 * and writes one company and agent, and Call writes extension 101 in the INCOMING state. Each test
 * then runs a poll and checks the extension row, the gateway's printed lines and the day's trace
 * file. Several tests stop the service's timer and call CallAPI by hand, so one poll runs at a
 * known moment, while the first test lets the running service poll and waits on the trace. Gateway
 * lines are counted before a poll, so only lines added after that count are compared.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace CyriLix.Tests
{
    /// <summary>
    /// tests in one xUnit collection share one StandIns instance and do not run in parallel, so
    /// they use the same database and processes one after another
    /// </summary>
    [Collection("StandIns")]
    public class ServiceTests
    {
        readonly StandIns standIns;
        readonly FunctionClass db = new FunctionClass();
        /// <summary>
        /// the file name is log followed by today's date as ddMMyyyy and .txt, under the
        /// TracingFolder setting, and it is fixed when the test class is constructed
        /// </summary>
        readonly string tracePath = ConfigurationManager.AppSettings["TracingFolder"] + "\\log" + DateTime.Now.ToString("ddMMyyyy") + ".txt";

        public ServiceTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        // a company set up with the given key, and no extensions, mappings or master rows
        void Setup(string authKey, int useEasygo)
        {
            // the deletes clear every table the tests touch, so rows from an earlier test in the
            // shared database are not read; agent1 gets pid 1, matching the Process_1 tables the
            // tests query
            db.ExecuteCommand("DELETE FROM Company_Setup; DELETE FROM Admin_Agent_Master; DELETE FROM Campaign_Master; DELETE FROM Admin_Extention_Master;"
                + " DELETE FROM Campaign_1_Mapping; DELETE FROM Process_1_Master; DELETE FROM Process_Master; DELETE FROM EasyGO_CDR;"
                + " INSERT INTO Company_Setup(Auth_Key, Sender_Id, Use_Easygo) VALUES('" + authKey + "', '1234', " + useEasygo + ");"
                + " INSERT INTO Admin_Agent_Master(Agent_Name, pid) VALUES('agent1', 1); INSERT INTO Campaign_Master(Campaign_Id) VALUES(1)");
            // deleting the trace file means Trace returns only what this test's polls write
            File.Delete(tracePath);
        }

        // an incoming call from callerId on extension 101 of agent1, process 1, campaign 1
        void Call(string callerId, string deviceId)
        {
            // the delete leaves at most one extension row; a null deviceId becomes SQL NULL and
            // any other value is quoted, and SrNo 7 is the key that Campaign_1_Mapping rows use
            // below
            db.ExecuteCommand("DELETE FROM Admin_Extention_Master; INSERT INTO Admin_Extention_Master(Extention_No, Agent_Name, State, CRM_State, Caller_Id, SrNo, Campaign_Id, Device_Id, Emr_Check)"
                + " VALUES('101', 'agent1', 'INCOMING', 'Idle', '" + callerId + "', 7, 1, " + (deviceId == null ? "NULL" : "'" + deviceId + "'") + ", 1)");
        }

        static void Stop(Service1 service)
        {
            // OnStop is protected, so it is reached through reflection; invoking the ServiceBase
            // method still dispatches to an override in Service1
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }

        // a service whose timer is stopped, so that the test polls by itself
        static Service1 StoppedService()
        {
            Service1 service = new Service1();
            Stop(service);
            return service;
        }

        /// <summary>
        /// an empty string when nothing has been traced yet lets Contains checks fail instead of
        /// throwing
        /// </summary>
        string Trace()
        {
            return File.Exists(tracePath) ? File.ReadAllText(tracePath) : "";
        }

        DataRow Extension()
        {
            // Rows[0] throws if Call has not written extension 101
            return db.GetData("SELECT CRM_State, crm_unique_id_ext, ELVARO_Master_Id FROM Admin_Extention_Master WHERE Extention_No = '101'").Rows[0];
        }

        [Fact]
        public void PollMarksAnIncomingCallAndNotifiesTheAgentsDevice()
        {
            Setup(StandIns.ServerKey, 0);
            Call("9876543210", "device-1");
            db.ExecuteCommand("INSERT INTO Campaign_1_Mapping(SrNo, Customer_Id) VALUES(7, 42)");
            // lines already present are dropped later by Skip(sent)
            int sent = StandIns.Lines(standIns.Gateway).Length;

            Service1 service = new Service1();
            try
            {
                // Wait checks for up to about 20 seconds for the service's own timer to trace a
                // result; the extra sleep lets more timer polls run, and Assert.Single then shows
                // they sent nothing more
                Assert.True(StandIns.Wait(() => Trace().Contains("Firebase Result :")));
                Thread.Sleep(2500);
            }
            finally { Stop(service); }
            // a poll begun before the stop ends before the rows are read
            Thread.Sleep(1000);

            string[] messages = StandIns.Lines(standIns.Gateway).Skip(sent).ToArray();
            DataRow extension = Extension();
            Assert.Single(messages);
            Assert.Contains("\"to\":\"device-1\"", messages[0]);
            Assert.Contains("\"master_id\":\"42\"", messages[0]);
            // the crm_uid in the message must equal the value stored on the extension
            Assert.Contains("\"crm_uid\":\"" + extension["crm_unique_id_ext"] + "\"", messages[0]);
            Assert.Contains("Firebase Result :{\"multicast_id\":", Trace());
            Assert.Equal("Incoming", extension["CRM_State"]);
            // the unique id is "1" followed by the four-digit current year and more characters
            Assert.StartsWith("1" + DateTime.Now.Year, extension["crm_unique_id_ext"].ToString());
            Assert.Equal(42, extension["ELVARO_Master_Id"]);

            // a config without a tracing folder, in a domain of its own, still starts the service
            string config = Path.GetTempFileName();
            // replacing "Trace" with an empty string leaves the copied config without a tracing
            // folder value
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"Trace\"", "\"\""));
            // a new AppDomain is needed because ConfigurationManager reads the config file of its
            // own domain; ApplicationBase keeps the same assemblies loadable
            AppDomain domain = AppDomain.CreateDomain("NoTracingFolder", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // the check passes if constructing and stopping a service there throws nothing; the
            // domain is unloaded and the file deleted even when it throws
            try { domain.DoCallBack(() => StoppedService()); }
            finally { AppDomain.Unload(domain); File.Delete(config); }
        }

        [Fact]
        public void WithoutMappingTheMasterIdIsFoundOrMadeInTheProcessMaster()
        {
            Setup(StandIns.ServerKey, 0);
            Service1 service = StoppedService();
            Call("9876543210", "device-1");
            // with no Campaign_1_Mapping row for SrNo 7, this poll inserts a Process_1_Master row
            // for the caller
            service.CallAPI();
            DataRow master = db.GetData("SELECT Master_Id, Phone_No, SAN_FileName FROM Process_1_Master").Rows[0];
            Assert.Equal("9876543210", master["Phone_No"]);
            Assert.Equal("Incoming Call", master["SAN_FileName"]);
            Assert.Equal(master["Master_Id"], Extension()["ELVARO_Master_Id"]);

            // the Mobile_No column plus a Process_Master row of Field_Type 'Phone No' let the
            // second call be matched on that column rather than Phone_No
            db.AddColumn("Process_1_Master", "Mobile_No", "NVARCHAR(20)");
            db.ExecuteCommand("INSERT INTO Process_1_Master(Phone_No, Mobile_No, SAN_FileName) VALUES('1111', '5550001', 'Upload');"
                + " INSERT INTO Process_Master(Pid, Field_Name, Field_Type) VALUES(1, 'Mobile_No', 'Phone No')");
            int uploaded = db.ExecuteScalar("SELECT Master_Id FROM Process_1_Master WHERE Mobile_No = '5550001'");
            Call("5550001", "device-1");
            service.CallAPI();
            Assert.Equal(uploaded, Extension()["ELVARO_Master_Id"]);
            // a count of 2 shows the second call found the uploaded row and made no new one
            Assert.Equal(2, db.ExecuteScalar("SELECT COUNT(*) FROM Process_1_Master"));
            // the last gateway line carries the id that was found
            Assert.Contains("\"master_id\":\"" + uploaded + "\"", StandIns.Lines(standIns.Gateway).Last());
        }

        [Fact]
        public void WithEasygoTheCdrIsUpdatedAndTheMessageStillSent()
        {
            Setup(StandIns.ServerKey, 1);
            // with Use_Easygo 1 the CDR row for the caller's number must receive the same unique
            // id as the extension
            db.ExecuteCommand("INSERT INTO EasyGO_CDR(phone_no) VALUES('9876543210')");
            Service1 service = StoppedService();
            Call("9876543210", "device-easygo");
            service.CallAPI();
            Assert.NotEqual("", Extension()["crm_unique_id_ext"].ToString());
            Assert.Equal(Extension()["crm_unique_id_ext"], db.ExecuteScalarString("SELECT cCrm_unique_ID FROM EasyGO_CDR"));
            Assert.Contains("\"to\":\"device-easygo\"", StandIns.Lines(standIns.Gateway).Last());
        }

        [Fact]
        public void AWrongServerKeyIsTracedAndTheStateStillSet()
        {
            // the gateway was started with ServerKey, so another key yields a traced 401 and no
            // gateway line, while the state is still set
            Setup("wrong-key", 0);
            Service1 service = StoppedService();
            Call("9876543210", "device-1");
            int sent = StandIns.Lines(standIns.Gateway).Length;
            service.CallAPI();
            Assert.Contains("Firebase Result :error :", Trace());
            Assert.Contains("401", Trace());
            Assert.Equal("Incoming", Extension()["CRM_State"]);
            Assert.Equal(sent, StandIns.Lines(standIns.Gateway).Length);
        }

        [Fact]
        public void WithoutDeviceNothingIsSent()
        {
            Setup(StandIns.ServerKey, 0);
            Service1 service = StoppedService();
            Call("9876543210", null);
            int sent = StandIns.Lines(standIns.Gateway).Length;
            service.CallAPI();
            // -1 is traced as the result when the extension has no device
            Assert.Contains("Firebase Result :-1", Trace());
            Assert.Equal("Incoming", Extension()["CRM_State"]);
            Assert.Equal(sent, StandIns.Lines(standIns.Gateway).Length);
        }

        [Fact]
        public void ServiceInstallerTakesItsNamesFromTheExeConfig()
        {
            // Single throws unless the installer holds exactly one ServiceInstaller
            ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("CyriLix", installer.ServiceName);
            Assert.Equal("CyriLix", installer.DisplayName);
            Assert.Equal("Marks incoming calls in the CRM and notifies the agent's device", installer.Description);
        }

        [Fact]
        public void UrlsAreReadInTheBackgroundAndNullsQuoted()
        {
            Service1 service = StoppedService();
            Assert.Equal("Message sent to 123", service.ExecuteURLInBackground("http://127.0.0.1:18085/sms?to=123&text=hi"));
            // an unknown path yields text starting with ELVARO ERROR instead of an exception
            Assert.StartsWith("ELVARO ERROR :", service.ExecuteURLInBackground("http://127.0.0.1:18085/none"));
            Assert.Equal("NULL", service.ChecKNull(null));
            // apostrophes are dropped before quoting, so O's becomes 'Os'
            Assert.Equal("'Os'", service.ChecKNull("O's"));
        }
    }
}
