/*
 * Runs as a Windows service that polls the database every second for agent extensions that are in
 * an incoming state, have a caller ID and show an idle CRM state. For each one it marks the
 * extension as incoming through a stored procedure, stores a unique CRM id against the extension
 * and posts a push message to the agent's device. The constructor loads the company settings table
 * into dtComp once, and every notification reads its key, sender and flag from the first row.
 * Polls run on the single GetThread, and a new one starts only when none is alive, so polls never
 * overlap. Progress and errors go to a daily text log.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace CyriLix
{
    public class Service1 : ServiceBase
    {
        private System.Timers.Timer timer1;
        private Thread GetThread;
        FunctionClass FunctionClassObj = new FunctionClass();
        string sTracingFolder = "";
        /// <summary>
        /// Loaded once at construction. Changes to Company_Setup are not seen until the service
        /// restarts, and an empty table makes each notification fail on Rows[0].
        /// </summary>
        DataTable dtComp = new DataTable();
        private System.ComponentModel.IContainer components = null;
        public Service1()
        {
            this.ServiceName = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
            EventLog.Log = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
            if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["TracingFolder"]))
                sTracingFolder = System.Configuration.ConfigurationManager.AppSettings["TracingFolder"];
            if (sTracingFolder != "" && !Directory.Exists(sTracingFolder))
                Directory.CreateDirectory(sTracingFolder);

            // The timer starts here in the constructor, before OnStart, and fires every 1000 ms.
            timer1 = new System.Timers.Timer();
            timer1.Interval = 1000;
            timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer1_Elapsed);
            timer1.Start();
            timer1.AutoReset = true;
            dtComp= FunctionClassObj.GetData("SELECT Auth_Key,Sender_Id,Use_Easygo FROM Company_Setup");
            InitializeComponent();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted T-SQL literal, and maps null to
        /// an empty string. For example, O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        public void traceWithTime(string message)
        {
            try
            {
                // The hh format is a 12-hour clock with no AM/PM marker. The file name changes
                // daily, for example log + ddMMyyyy + .txt, and any write failure is silently
                // ignored.
                string timeStamp = DateTime.Now.ToString("hh:mm:ss ") + message;
                File.AppendAllText(sTracingFolder + "\\log" + DateTime.Now.ToString("ddMMyyyy") + ".txt", timeStamp + System.Environment.NewLine);
            }
            catch { }
        }

        private void Timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Starts a poll only if no worker exists or the last one has finished. Otherwise
                // it just logs that a poll is still running, so slow polls are skipped rather than
                // stacked.
                if (GetThread != null)
                {
                    if (!GetThread.IsAlive)
                    {
                        GetThread = new Thread(CallAPI);
                        GetThread.Start();
                    }
                    else
                        traceWithTime("Receiving Data....." + System.Environment.NewLine);
                }
                else
                {
                    GetThread = new Thread(CallAPI);
                    GetThread.Start();
                }
            }
            catch
            {
                traceWithTime("Receiving Data....." + System.Environment.NewLine);
            }
        }

        /// <summary>
        /// Runs one poll: it reads the matching extensions, then updates the state and sends a
        /// notification for each row in turn. An exception stops the remaining rows and is logged.
        /// </summary>
        public void CallAPI()
        {
            FunctionClass FunctionClassObj = new FunctionClass();
            try
            {
                // CRMUID is the current server time in style 121 with the space between date and
                // time removed. It later becomes part of the unique id.
                DataTable dtCallerId = this.FunctionClassObj.GetData(@"select Admin_Extention_Master.Agent_Name,Extention_No,State,CRM_State,Caller_Id,SrNo,Admin_Extention_Master.Campaign_Id,REPLACE(CONVERT(VARCHAR,GETDATE(),121),' ','') CRMUID
                            ,Device_Id,Admin_Agent_Master.pid from Admin_Extention_Master 
                            JOIN Campaign_Master ON Campaign_Master.Campaign_Id=Admin_Extention_Master.Campaign_Id
                            JOIN Admin_Agent_Master on Admin_Agent_Master.Agent_Name=Admin_Extention_Master.Agent_Name
                            where Admin_Extention_Master.Agent_Name is not null --AND Campaign_Master.Dial_Mode='Predictive'
                            AND Caller_Id IS NOT NULL AND Emr_Check=1 AND CRM_State='Idle' AND State='INCOMING'");

                for (int i = 0; dtCallerId.Rows.Count > i; i++)
                {
                    // Calls UpdateCRMState with positional arguments: the state 'Incoming', the
                    // extension, two empty strings, the agent, pid, campaign id, an empty string,
                    // 0 and an empty string. Numeric fields pass through StringToInt rather than
                    // quoting.
                    FunctionClassObj.ExecuteCommand("UpdateCRMState 'Incoming','" + SqlText(dtCallerId.Rows[i]["Extention_No"].ToString()) + "','','','"
                       + SqlText(dtCallerId.Rows[i]["Agent_Name"].ToString()) + "'," + FunctionClassObj.StringToInt(dtCallerId.Rows[i]["pid"].ToString()) + "," + FunctionClassObj.StringToInt(dtCallerId.Rows[i]["Campaign_Id"].ToString()) + ",'',0,''");
                    SendNotificationFromFirebaseCloud(dtCallerId.Rows[i]["Caller_Id"].ToString(), dtCallerId.Rows[i]["Extention_No"].ToString(), dtCallerId.Rows[i]["SrNo"].ToString(),
                        dtCallerId.Rows[i]["CRMUID"].ToString(), dtCallerId.Rows[i]["pid"].ToString(), dtCallerId.Rows[i]["Device_Id"].ToString());
                }
            }
            catch (Exception ex)
            {
                traceWithTime("Error :" + ex.Message + ex.InnerException);
            }

        }

        /// <summary>
        /// Does nothing unless both DeviceId and pid are non-empty and pid is all digits. In that
        /// case result stays "-1" and is still logged. Errors are caught and logged in place of the
        /// response body.
        /// </summary>
        public void SendNotificationFromFirebaseCloud(string PhoneNo, string ExtentionNo, string sSrNo, string crmuid, string pid, string DeviceId)
        {
            FunctionClass FunctionClassObj = new FunctionClass();
            var result = "-1";
            try
            {
                // pid is spliced into the table name Campaign_{pid}_Mapping, so the digit check
                // keeps that name well formed.
                if (DeviceId != "" && pid != "" && pid.All(char.IsDigit))
                {
                    string Master_Id = FunctionClassObj.ExecuteScalarString("SELECT Customer_Id from Campaign_" + pid + "_Mapping Where SrNo=" + FunctionClassObj.StringToInt(sSrNo));
                    // If the mapping has no positive customer id for this SrNo, the master id is
                    // looked up through GetMasterId using the phone number.
                    if (FunctionClassObj.StringToInt(Master_Id) <= 0)
                    {
                        Master_Id = FunctionClassObj.GetMasterId(pid, PhoneNo);
                    }
                    // The id is pid followed by the timestamp. For example, pid 7 gives "7" plus
                    // the CRMUID string.
                    string uid = pid + crmuid;
                    string Easygo_Update = "";
                    // When Use_Easygo is 1, a second UPDATE is appended to the same batch. It tags
                    // the EasyGO_CDR rows for this phone number with the same id.
                    if (FunctionClassObj.StringToInt(dtComp.Rows[0]["Use_Easygo"].ToString()) == 1)
                        Easygo_Update = "; UPDATE EasyGO_CDR SET cCrm_unique_ID='" + SqlText(uid) + "' WHERE phone_no='" + SqlText(PhoneNo) + "'";
                    FunctionClassObj.ExecuteCommand("Update Admin_Extention_Master SET crm_unique_id_ext='" + SqlText(uid) + "',ELVARO_Master_Id=" + FunctionClassObj.StringToInt(Master_Id) + " WHERE Extention_No='" + SqlText(ExtentionNo) + "' " + Easygo_Update);

                    var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["FcmUrl"]);

                    request.ContentType = "application/json";
                    // The authorization key and sender id come from the first Company_Setup row.
                    // The target URL comes from the FcmUrl app setting.
                    request.Headers.Add(HttpRequestHeader.Authorization, "key=" + dtComp.Rows[0]["Auth_Key"].ToString());
                    request.Headers.Add(string.Format("Sender: id={0}", dtComp.Rows[0]["Sender_Id"].ToString()));

                    request.Method = "POST";

                    var data = new
                    {
                        to = DeviceId,
                        priority = "high",
                        notification = true,
                        data = new
                        {
                            customer_number = sSrNo,
                            master_id = Master_Id,
                            crm_uid = uid,
                            caller_Id = PhoneNo,
                            caller_Name = "ELVARO CCS",
                            status = "Open"
                        }
                    };

                    var json = JsonConvert.SerializeObject(data);
                    using (var streamWriter = new StreamWriter(request.GetRequestStream())) { streamWriter.Write(json); }
                    var httpResponse = request.GetResponse();
                    using (StreamReader sr = new StreamReader(httpResponse.GetResponseStream()))
                    { result = sr.ReadToEnd(); };
                }
            }
            catch (Exception ex)
            { result = "error :" + ex.Message; }
            // Logged after every call, whether it sent a message, skipped or failed.
            traceWithTime("Firebase Result :" + result);
        }
        /// <summary>
        /// Returns the unquoted word NULL for null. Otherwise it wraps the value in single quotes
        /// after removing any quotes inside it, so O'Neil becomes 'ONeil'.
        /// </summary>
        public string ChecKNull(string str)
        {
            if (str == null)
                return "NULL";
            else
                return "'" + str.Replace("'", "") + "'";
        }
        /// <summary>
        /// Performs a GET and returns the response body. On failure it returns an error prefix
        /// followed by the exception message instead of throwing.
        /// </summary>
        public string ExecuteURLInBackground(string URLString)
        {
            string contents = string.Empty;
            StreamReader reader = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                // A null proxy makes the request go straight to the host, ignoring any system
                // proxy.
                request.Proxy = null;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                contents = reader.ReadToEnd();
            }
            catch (Exception err)
            { contents = "ELVARO ERROR :" + err.Message; }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return contents;
        }

        protected override void OnStart(string[] args)
        {
            traceWithTime("Start");
            // Runs a poll right away instead of waiting for the first timer tick, using the same
            // alive check as the timer.
            if (GetThread == null || !GetThread.IsAlive)
            {
                GetThread = new Thread(CallAPI);
                GetThread.Start();
            }
        }

        protected override void OnStop()
        {
            traceWithTime("Stop");
            // Only stops new polls. A poll already running on GetThread continues to the end.
            timer1.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
        }
    }
    /// <summary>
    /// One entry in a JSON payload: a contact's name, email, caller number, where it was dropped
    /// from and its campaign name.
    /// </summary>
    public class Record
    {
        public string name { get; set; }
        public string email { get; set; }
        public string caller_number { get; set; }
        public string dropped_from { get; set; }
        public string campaign_name { get; set; }
    }

    /// <summary>
    /// Top-level JSON shape, holding a status string and a list of Record entries.
    /// </summary>
    public class RootObject
    {
        public string status { get; set; }
        public List<Record> data { get; set; }
    }
}
