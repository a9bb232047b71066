using System;
using System.ComponentModel;
using System.Runtime;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ServiceModel;



namespace ShotAnalyzer.RegService
    {
    [ServiceContract(Namespace = "GALVATRARegService.CompuNet")]
    [ServiceKnownType(typeof(RegisterInParam))]
    [ServiceKnownType(typeof(RegisterOutParam))]
    public interface ID4YRegService {

        [OperationContract]
        RegisterOutParam RegisterProduct(RegisterInParam param);
    } // end of ID4YRegService


    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/GALVATRARegService", Name = "RegisterOutParam")]
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough()]
    public class RegisterOutParam : IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [NonSerialized]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [OptionalField()]
        private int ErrorCodeField;

        [OptionalField()]
        private string ErrorMsgField;

        [OptionalField()]
        private string UnLockNbrField;

        [BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [DataMember()]
        public int ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                if ((this.ErrorCodeField.Equals(value) != true)) {
                    this.ErrorCodeField = value;
                    this.RaisePropertyChanged("ErrorCode");
                }
            }
        }

        [DataMember()]
        public string ErrorMsg {
            get {
                return this.ErrorMsgField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorMsgField, value) != true)) {
                    this.ErrorMsgField = value;
                    this.RaisePropertyChanged("ErrorMsg");
                }
            }
        }

        [DataMember()]
        public string UnLockNbr {
            get {
                return this.UnLockNbrField;
            }
            set {
                if ((object.ReferenceEquals(this.UnLockNbrField, value) != true)) {
                    this.UnLockNbrField = value;
                    this.RaisePropertyChanged("UnLockNbr");
                }
            }
        }
        private System.ComponentModel.PropertyChangedEventHandler me;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler handler = this.me;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                do {
                    handler2 = handler;
                    System.ComponentModel.PropertyChangedEventHandler handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.me, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler handler = this.me;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                do {
                    handler2 = handler;
                    System.ComponentModel.PropertyChangedEventHandler handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.me, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler handler = this.me;
            if ((handler != null)) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    } // end of RegisterOutParam


    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GALVATRARegServiceClient : System.ServiceModel.ClientBase<ID4YRegService>, ID4YRegService {

        public GALVATRARegServiceClient() {
        }

        public GALVATRARegServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public GALVATRARegServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public GALVATRARegServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public GALVATRARegServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public RegisterOutParam RegisterProduct(RegisterInParam param) {
            return base.Channel.RegisterProduct(param);
        }
    } // end of GALVATRARegServiceClient
} // end of namespace ShotAnalyzer.RegService
