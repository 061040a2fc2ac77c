-- CyriLix: the tables and the procedure that the service and FunctionClass use.
-- Batches are separated by GO lines.
CREATE TABLE Company_Setup (Auth_Key NVARCHAR(500), Sender_Id NVARCHAR(50), Use_Easygo INT NOT NULL DEFAULT 0, SMTP_Port INT, Enable_Ssl BIT NOT NULL DEFAULT 0)
CREATE TABLE Admin_Extention_Master (Extention_No NVARCHAR(20), Agent_Name NVARCHAR(50), State NVARCHAR(20), CRM_State NVARCHAR(20), Caller_Id NVARCHAR(20), SrNo INT,
    Campaign_Id INT, Device_Id NVARCHAR(500), Emr_Check INT NOT NULL DEFAULT 0, crm_unique_id_ext NVARCHAR(50), ELVARO_Master_Id INT)
CREATE TABLE Campaign_Master (Campaign_Id INT)
CREATE TABLE Admin_Agent_Master (Agent_Name NVARCHAR(50), pid INT)
CREATE TABLE Campaign_1_Mapping (SrNo INT, Customer_Id INT)
CREATE TABLE Process_1_Master (Master_Id INT IDENTITY(1,1) PRIMARY KEY, Phone_No NVARCHAR(20), SAN_InsertDate DATETIME, SAN_FileName NVARCHAR(100))
CREATE TABLE Process_Master (Pid INT, Field_Name NVARCHAR(50), Field_Type NVARCHAR(50))
CREATE TABLE EasyGO_CDR (phone_no NVARCHAR(20), cCrm_unique_ID NVARCHAR(50))
CREATE TABLE Ticket_Response_Log (Log_Date DATETIME, From_Email NVARCHAR(100), To_EMail NVARCHAR(100), Subject NVARCHAR(200), EMail_Message NVARCHAR(4000), Status NVARCHAR(50))
CREATE TABLE SMS_Log (Log_Date DATETIME, Phone_No NVARCHAR(20), SMS_Message NVARCHAR(1000), Delivery_Status NVARCHAR(100), User_Name NVARCHAR(50), Pid INT)
CREATE TABLE TMS_Ticket_Log (Log_Date DATETIME, Ticket_Id INT, Login_Id INT, Log_Action NVARCHAR(100), Action_Detail NVARCHAR(4000))
GO
CREATE PROCEDURE UpdateCRMState @CRM_State NVARCHAR(20), @Extention_No NVARCHAR(20), @Caller_Id NVARCHAR(20), @Call_Type NVARCHAR(20), @Agent_Name NVARCHAR(50),
    @Pid INT, @Campaign_Id INT, @Disposition NVARCHAR(50), @Master_Id INT, @Remarks NVARCHAR(500)
AS
BEGIN
    UPDATE Admin_Extention_Master SET CRM_State = @CRM_State WHERE Extention_No = @Extention_No
END
GO
