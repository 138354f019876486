// Proxy of the TVToolsService1 web service (SOAP 1.1, document/literal), as wsdl.exe writes one,
// with only the web methods the code calls.
namespace TVToolsWSClient.TVToolsWS {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TVToolsService1Soap", Namespace="http://tempuri.org/")]
    public partial class TVToolsService1 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public TVToolsService1() {
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Ping1", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponse Ping1(string password, string company) {
            object[] results = this.Invoke("Ping1", new object[] {
                        password,
                        company});
            return ((TVToolsResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/StartAdminSession", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int StartAdminSession(int companyID) {
            object[] results = this.Invoke("StartAdminSession", new object[] {
                        companyID});
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/sendCommandPPCDebut", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int sendCommandPPCDebut(int[] ids, string command, int numID) {
            object[] results = this.Invoke("sendCommandPPCDebut", new object[] {
                        ids,
                        command,
                        numID});
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/sendCommandPPCLoop", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponseSendCommandPPC sendCommandPPCLoop(int numID) {
            object[] results = this.Invoke("sendCommandPPCLoop", new object[] {
                        numID});
            return ((TVToolsResponseSendCommandPPC)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/breakCommandPPC2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void breakCommandPPC2(int numID) {
            this.Invoke("breakCommandPPC2", new object[] {
                        numID});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/sendCommandDatabase", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponse sendCommandDatabase(string command) {
            object[] results = this.Invoke("sendCommandDatabase", new object[] {
                        command});
            return ((TVToolsResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/MakeSynchroFile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MakeSynchroFile() {
            this.Invoke("MakeSynchroFile", new object[0]);
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMaxRequestLength", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public long GetMaxRequestLength() {
            object[] results = this.Invoke("GetMaxRequestLength", new object[0]);
            return ((long)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AppendChunk", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AppendChunk(string fileName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] buffer, long offset, int numID) {
            object[] results = this.Invoke("AppendChunk", new object[] {
                        fileName,
                        buffer,
                        offset,
                        numID});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CheckFileHash", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CheckFileHash(string fileName, int numID) {
            object[] results = this.Invoke("CheckFileHash", new object[] {
                        fileName,
                        numID});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetFileTime", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetFileTime(string fileName, int numID, System.DateTime lastWrite) {
            this.Invoke("SetFileTime", new object[] {
                        fileName,
                        numID,
                        lastWrite});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetFileSize", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponseLong GetFileSize(string fileName, int numID) {
            object[] results = this.Invoke("GetFileSize", new object[] {
                        fileName,
                        numID});
            return ((TVToolsResponseLong)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DownloadChunk", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponseByte DownloadChunk(string fileName, long offset, int size, int numID) {
            object[] results = this.Invoke("DownloadChunk", new object[] {
                        fileName,
                        offset,
                        size,
                        numID});
            return ((TVToolsResponseByte)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/sendState2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string sendState2(int id, string state, int v, int companyId) {
            object[] results = this.Invoke("sendState2", new object[] {
                        id,
                        state,
                        v,
                        companyId});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/sendState3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponseByte1 sendState3(TVToolsResponseByte1 r) {
            object[] results = this.Invoke("sendState3", new object[] {
                        r});
            return ((TVToolsResponseByte1)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/genericMethod", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponse genericMethod(int code, int v1, int v2, string s1, string s2) {
            object[] results = this.Invoke("genericMethod", new object[] {
                        code,
                        v1,
                        v2,
                        s1,
                        s2});
            return ((TVToolsResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/genericMethod1", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TVToolsResponseByte1 genericMethod1(int code, TVToolsResponseByte1 r) {
            object[] results = this.Invoke("genericMethod1", new object[] {
                        code,
                        r});
            return ((TVToolsResponseByte1)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/sendCommand1", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void sendCommand1(int target, string message, int fromId) {
            this.Invoke("sendCommand1", new object[] {
                        target,
                        message,
                        fromId});
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class TVToolsResponse {
        
        public string res;
        
        public string error;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class TVToolsResponseLong {
        
        public long res;
        
        public System.DateTime dt;
        
        public string error;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class TVToolsResponseByte {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] res;
        
        public string error;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class TVToolsResponseByte1 {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] res;
        
        public string error;
        
        public string s1;
        
        public string s2;
        
        public string s3;
        
        public string s4;
        
        public string s5;
        
        public string s6;
        
        public string s7;
        
        public string s8;
        
        public int v1;
        
        public int v2;
        
        public int v3;
        
        public int v4;
        
        public int v5;
        
        public int v6;
        
        public int v7;
        
        public int v8;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class TVToolsResponseSendCommandPPC {
        
        public int[] res;
        
        public string[] resMess;
        
        public string mess;
        
        public string error;
    }
}
