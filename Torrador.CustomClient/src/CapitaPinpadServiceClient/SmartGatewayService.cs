namespace Torrador.CustomClient.CapitaPinpadServiceClient {
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <summary>
    /// SOAP client of the Capita SmartGateway web service, with the operations the pinpad driver
    /// uses. Every operation names the smart client (address and port) that drives the pinpad.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SmartGatewayServiceSoap", Namespace=SmartGatewayService.ServiceNamespace)]
    public partial class SmartGatewayService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        internal const string ServiceNamespace = "urn:CapitaSmartGateway";
        
        private SendOrPostCallback CardPaymentOperationCompleted;
        
        private SendOrPostCallback ReferenceCardOperationCompleted;
        
        private SendOrPostCallback StatusCheckOperationCompleted;
        
        /// <remarks/>
        public SmartGatewayService(string url) {
            this.Url = url;
        }
        
        /// <remarks/>
        public event CardPaymentCompletedEventHandler CardPaymentCompleted;
        
        /// <remarks/>
        public event ReferenceCardCompletedEventHandler ReferenceCardCompleted;
        
        /// <remarks/>
        public event StatusCheckCompletedEventHandler StatusCheckCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute(ServiceNamespace + "/CardPayment", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TransactionResult CardPayment(string smartClientAddress, int smartClientPort, string merchantReference, decimal amount, bool refund, bool cardholderNotPresent, string accountId) {
            object[] results = this.Invoke("CardPayment", new object[] {
                        smartClientAddress,
                        smartClientPort,
                        merchantReference,
                        amount,
                        refund,
                        cardholderNotPresent,
                        accountId});
            return ((TransactionResult)(results[0]));
        }
        
        /// <remarks/>
        public void CardPaymentAsync(string smartClientAddress, int smartClientPort, string merchantReference, decimal amount, bool refund, bool cardholderNotPresent, string accountId, object userState) {
            if ((this.CardPaymentOperationCompleted == null)) {
                this.CardPaymentOperationCompleted = new SendOrPostCallback(this.OnCardPaymentOperationCompleted);
            }
            this.InvokeAsync("CardPayment", new object[] {
                        smartClientAddress,
                        smartClientPort,
                        merchantReference,
                        amount,
                        refund,
                        cardholderNotPresent,
                        accountId}, this.CardPaymentOperationCompleted, userState);
        }
        
        private void OnCardPaymentOperationCompleted(object arg) {
            if ((this.CardPaymentCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.CardPaymentCompleted(this, new CardPaymentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute(ServiceNamespace + "/ReferenceCard", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TransactionResult ReferenceCard(string smartClientAddress, int smartClientPort, string merchantReference, bool cardholderNotPresent, string accountId) {
            object[] results = this.Invoke("ReferenceCard", new object[] {
                        smartClientAddress,
                        smartClientPort,
                        merchantReference,
                        cardholderNotPresent,
                        accountId});
            return ((TransactionResult)(results[0]));
        }
        
        /// <remarks/>
        public void ReferenceCardAsync(string smartClientAddress, int smartClientPort, string merchantReference, bool cardholderNotPresent, string accountId, object userState) {
            if ((this.ReferenceCardOperationCompleted == null)) {
                this.ReferenceCardOperationCompleted = new SendOrPostCallback(this.OnReferenceCardOperationCompleted);
            }
            this.InvokeAsync("ReferenceCard", new object[] {
                        smartClientAddress,
                        smartClientPort,
                        merchantReference,
                        cardholderNotPresent,
                        accountId}, this.ReferenceCardOperationCompleted, userState);
        }
        
        private void OnReferenceCardOperationCompleted(object arg) {
            if ((this.ReferenceCardCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.ReferenceCardCompleted(this, new ReferenceCardCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute(ServiceNamespace + "/StatusCheck", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StatusResult StatusCheck(string smartClientAddress, int smartClientPort) {
            object[] results = this.Invoke("StatusCheck", new object[] {
                        smartClientAddress,
                        smartClientPort});
            return ((StatusResult)(results[0]));
        }
        
        /// <remarks/>
        public void StatusCheckAsync(string smartClientAddress, int smartClientPort, object userState) {
            if ((this.StatusCheckOperationCompleted == null)) {
                this.StatusCheckOperationCompleted = new SendOrPostCallback(this.OnStatusCheckOperationCompleted);
            }
            this.InvokeAsync("StatusCheck", new object[] {
                        smartClientAddress,
                        smartClientPort}, this.StatusCheckOperationCompleted, userState);
        }
        
        private void OnStatusCheckOperationCompleted(object arg) {
            if ((this.StatusCheckCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.StatusCheckCompleted(this, new StatusCheckCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <summary>
    /// Outcome of a CardPayment or ReferenceCard call. ResponseCode holds a TxnResponseCodes value;
    /// the receipts are the texts the smart client printed.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace=SmartGatewayService.ServiceNamespace)]
    public partial class TransactionResult {
        public int ResponseCode;
        public string ResponseDescription;
        public decimal Amount;
        public System.DateTime TransactionDateTime;
        public string TransactionId;
        public string MerchantNumber;
        public string TerminalId;
        public string CardScheme;
        public string MaskedPan;
        public string ExpiryDate;
        public string AuthCode;
        public string VerificationMethod;
        public string CaptureMethod;
        public string TokenId;
        public string CustomerReceipt;
        public string MerchantReceipt;
    }
    
    /// <summary>
    /// Current state of the pinpad behind a smart client; StatusCode holds a StatusCodes value.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace=SmartGatewayService.ServiceNamespace)]
    public partial class StatusResult {
        public int StatusCode;
        public string StatusDescription;
    }
}
