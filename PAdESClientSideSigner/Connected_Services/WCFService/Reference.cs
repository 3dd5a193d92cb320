namespace PAdESClientSideSigner
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContract(ConfigurationName = "WCFService.IWCFService")]
    public interface IWCFService
    {
        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/RequestTimeStamp", ReplyAction = "http://tempuri.org/IWCFService/RequestTimeStampResponse")]
        string RequestTimeStamp(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/GetProcessedTimeStamps", ReplyAction = "http://tempuri.org/IWCFService/GetProcessedTimeStampsResponse")]
        string GetProcessedTimeStamps(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/UploadErrorReport", ReplyAction = "http://tempuri.org/IWCFService/UploadErrorReportResponse")]
        string UploadErrorReport(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/Registration", ReplyAction = "http://tempuri.org/IWCFService/RegistrationResponse")]
        string Registration(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/UpdateRegistration", ReplyAction = "http://tempuri.org/IWCFService/UpdateRegistrationResponse")]
        string UpdateRegistration(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/GetRegistrationInformation", ReplyAction = "http://tempuri.org/IWCFService/GetRegistrationInformationResponse")]
        string GetRegistrationInformation(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/GetActualBalance", ReplyAction = "http://tempuri.org/IWCFService/GetActualBalanceResponse")]
        string GetActualBalance(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/Ping", ReplyAction = "http://tempuri.org/IWCFService/PingResponse")]
        string Ping(string requestxml);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IWCFService/GetVatRates", ReplyAction = "http://tempuri.org/IWCFService/GetVatRatesResponse")]
        string GetVatRates();
    }
}
