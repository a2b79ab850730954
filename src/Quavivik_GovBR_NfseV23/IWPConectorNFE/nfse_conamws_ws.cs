namespace nfse_conamws {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ws_nfeSoapBinding", Namespace="NFe")]
    public class ws_nfe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ws_nfe() {
            this.Url = "https://nfehomologacao.etransparencia.com.br/sp.pirassununga/webservice/aws_nfe.aspx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("NFeaction/AWS_NFE.PROCESSARPS", RequestElementName="ws_nfe.PROCESSARPS", RequestNamespace="NFe", ResponseElementName="ws_nfe.PROCESSARPSResponse", ResponseNamespace="NFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Sdt_processarpsout")]
        public Sdt_ProcessarpsOut PROCESSARPS(Sdt_ProcessarpsIn Sdt_processarpsin) {
            object[] results = this.Invoke("PROCESSARPS", new object[] {
                        Sdt_processarpsin});
            return ((Sdt_ProcessarpsOut)(results[0]));
        }
        
        public System.IAsyncResult BeginPROCESSARPS(Sdt_ProcessarpsIn Sdt_processarpsin, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PROCESSARPS", new object[] {
                        Sdt_processarpsin}, callback, asyncState);
        }
        
        public Sdt_ProcessarpsOut EndPROCESSARPS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Sdt_ProcessarpsOut)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("NFeaction/AWS_NFE.CONSULTANOTASPROTOCOLO", RequestElementName="ws_nfe.CONSULTANOTASPROTOCOLO", RequestNamespace="NFe", ResponseElementName="ws_nfe.CONSULTANOTASPROTOCOLOResponse", ResponseNamespace="NFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Sdt_consultanotasprotocoloout")]
        public SDT_ConsultaNotasProtocoloOut CONSULTANOTASPROTOCOLO(SDT_ConsultaProtocoloIn Sdt_consultanotasprotocoloin) {
            object[] results = this.Invoke("CONSULTANOTASPROTOCOLO", new object[] {
                        Sdt_consultanotasprotocoloin});
            return ((SDT_ConsultaNotasProtocoloOut)(results[0]));
        }
        
        public System.IAsyncResult BeginCONSULTANOTASPROTOCOLO(SDT_ConsultaProtocoloIn Sdt_consultanotasprotocoloin, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CONSULTANOTASPROTOCOLO", new object[] {
                        Sdt_consultanotasprotocoloin}, callback, asyncState);
        }
        
        public SDT_ConsultaNotasProtocoloOut EndCONSULTANOTASPROTOCOLO(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SDT_ConsultaNotasProtocoloOut)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("NFeaction/AWS_NFE.CONSULTAPROTOCOLO", RequestElementName="ws_nfe.CONSULTAPROTOCOLO", RequestNamespace="NFe", ResponseElementName="ws_nfe.CONSULTAPROTOCOLOResponse", ResponseNamespace="NFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Sdt_consultaprotocoloout")]
        public SDT_ConsultaProtocoloOut CONSULTAPROTOCOLO(SDT_ConsultaProtocoloIn Sdt_consultaprotocoloin) {
            object[] results = this.Invoke("CONSULTAPROTOCOLO", new object[] {
                        Sdt_consultaprotocoloin});
            return ((SDT_ConsultaProtocoloOut)(results[0]));
        }
        
        public System.IAsyncResult BeginCONSULTAPROTOCOLO(SDT_ConsultaProtocoloIn Sdt_consultaprotocoloin, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CONSULTAPROTOCOLO", new object[] {
                        Sdt_consultaprotocoloin}, callback, asyncState);
        }
        
        public SDT_ConsultaProtocoloOut EndCONSULTAPROTOCOLO(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SDT_ConsultaProtocoloOut)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("NFeaction/AWS_NFE.VERFICARPS", RequestElementName="ws_nfe.VERFICARPS", RequestNamespace="NFe", ResponseElementName="ws_nfe.VERFICARPSResponse", ResponseNamespace="NFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Sdt_processarpsout")]
        public Sdt_ProcessarpsOut VERFICARPS(Sdt_ProcessarpsIn Sdt_processarpsin) {
            object[] results = this.Invoke("VERFICARPS", new object[] {
                        Sdt_processarpsin});
            return ((Sdt_ProcessarpsOut)(results[0]));
        }
        
        public System.IAsyncResult BeginVERFICARPS(Sdt_ProcessarpsIn Sdt_processarpsin, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VERFICARPS", new object[] {
                        Sdt_processarpsin}, callback, asyncState);
        }
        
        public Sdt_ProcessarpsOut EndVERFICARPS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Sdt_ProcessarpsOut)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("NFeaction/AWS_NFE.CANCELANOTAELETRONICA", RequestElementName="ws_nfe.CANCELANOTAELETRONICA", RequestNamespace="NFe", ResponseElementName="ws_nfe.CANCELANOTAELETRONICAResponse", ResponseNamespace="NFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Sdt_retornocancelanfe")]
        public Sdt_RetornoCancelaNFE CANCELANOTAELETRONICA(Sdt_CancelaNFE Sdt_cancelanfe) {
            object[] results = this.Invoke("CANCELANOTAELETRONICA", new object[] {
                        Sdt_cancelanfe});
            return ((Sdt_RetornoCancelaNFE)(results[0]));
        }
        
        public System.IAsyncResult BeginCANCELANOTAELETRONICA(Sdt_CancelaNFE Sdt_cancelanfe, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CANCELANOTAELETRONICA", new object[] {
                        Sdt_cancelanfe}, callback, asyncState);
        }
        
        public Sdt_RetornoCancelaNFE EndCANCELANOTAELETRONICA(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Sdt_RetornoCancelaNFE)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="NFe")]
    public class Sdt_ProcessarpsIn {
        
        public Sdt_ProcessarpsInLogin Login;
        
        public Sdt_ProcessarpsInSDTRPS SDTRPS;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_ProcessarpsIn.Login", Namespace="NFe")]
    public class Sdt_ProcessarpsInLogin {
        
        public string CodigoUsuario;
        
        public string CodigoContribuinte;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_ProcessarpsIn.SDTRPS", Namespace="NFe")]
    public class Sdt_ProcessarpsInSDTRPS {
        
        public string Ano;
        
        public string Mes;
        
        public string CPFCNPJ;
        
        public string DTIni;
        
        public string DTFin;
        
        public string TipoTrib;
        
        public string DtAdeSN;
        
        public string AlqIssSN_IP;
        
        public string Versao;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Reg20Item", IsNullable=false)]
        public Sdt_ProcessarpsInSDTRPSReg20Item[] Reg20;
        
        public Sdt_ProcessarpsInSDTRPSReg90 Reg90;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_ProcessarpsIn.SDTRPS.Reg20Item", Namespace="NFe")]
    public class Sdt_ProcessarpsInSDTRPSReg20Item {
        
        public string TipoNFS;
        
        public string NumRps;
        
        public string SerRps;
        
        public string DtEmi;
        
        public string RetFonte;
        
        public string CodSrv;
        
        public string DiscrSrv;
        
        public string VlNFS;
        
        public string VlDed;
        
        public string DiscrDed;
        
        public string VlBasCalc;
        
        public string AlqIss;
        
        public string VlIss;
        
        public string VlIssRet;
        
        public string CpfCnpTom;
        
        public string RazSocTom;
        
        public string TipoLogtom;
        
        public string LogTom;
        
        public string NumEndTom;
        
        public string ComplEndTom;
        
        public string BairroTom;
        
        public string MunTom;
        
        public string SiglaUFTom;
        
        public string CepTom;
        
        public string Telefone;
        
        public string InscricaoMunicipal;
        
        public string TipoLogLocPre;
        
        public string LogLocPre;
        
        public string NumEndLocPre;
        
        public string ComplEndLocPre;
        
        public string BairroLocPre;
        
        public string MunLocPre;
        
        public string SiglaUFLocpre;
        
        public string CepLocPre;
        
        public string Email1;
        
        public string Email2;
        
        public string Email3;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Reg30Item", IsNullable=false)]
        public Sdt_ProcessarpsInSDTRPSReg20ItemReg30Item[] Reg30;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_ProcessarpsIn.SDTRPS.Reg20Item.Reg30Item", Namespace="NFe")]
    public class Sdt_ProcessarpsInSDTRPSReg20ItemReg30Item {
        
        public string TributoSigla;
        
        public string TributoAliquota;
        
        public string TributoValor;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_ProcessarpsIn.SDTRPS.Reg90", Namespace="NFe")]
    public class Sdt_ProcessarpsInSDTRPSReg90 {
        
        public string QtdRegNormal;
        
        public string ValorNFS;
        
        public string ValorISS;
        
        public string ValorDed;
        
        public string ValorIssRetTom;
        
        public string QtdReg30;
        
        public string ValorTributos;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="NFe")]
    public class Sdt_ProcessarpsOut {
        
        public bool Retorno;
        
        public string Protocolo;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Message", IsNullable=false)]
        public Sdt_ProcessarpsOutMessage[] Messages;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_ProcessarpsOut.Message", Namespace="NFe")]
    public class Sdt_ProcessarpsOutMessage {
        
        public string Id;
        
        public sbyte Type;
        
        public string Description;
        
        public int LinErr;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SDT_ConsultaProtocoloIn.Login", Namespace="NFe")]
    public class SDT_ConsultaProtocoloInLogin {
        
        public string CodigoUsuario;
        
        public string CodigoContribuinte;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="NFe")]
    public class SDT_ConsultaProtocoloIn {
        
        public string Protocolo;
        
        public SDT_ConsultaProtocoloInLogin Login;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="NFe")]
    public class SDT_ConsultaProtocoloOut {
        
        public bool Retorno;
        
        public sbyte PrtXSts;
        
        public string PrtCSerRps;
        
        public long PrtCRps_1;
        
        public long PrtCRps_2;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> PrtLPrcIni;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> PrtLFinGrv;
        
        public int PnfCNfe_1;
        
        public int PnfCnfe_2;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Message", IsNullable=false)]
        public SDT_ConsultaProtocoloOutMessage[] Messages;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SDT_ConsultaProtocoloOut.Message", Namespace="NFe")]
    public class SDT_ConsultaProtocoloOutMessage {
        
        public string Id;
        
        public sbyte Type;
        
        public string Description;
        
        public int LinErr;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="NFe")]
    public class SDT_ConsultaNotasProtocoloOut {
        
        public bool Retorno;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Message", IsNullable=false)]
        public SDT_ConsultaNotasProtocoloOutMessage[] Messages;
        
        public SDT_ConsultaNotasProtocoloOutXML_Notas XML_Notas;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SDT_ConsultaNotasProtocoloOut.Message", Namespace="NFe")]
    public class SDT_ConsultaNotasProtocoloOutMessage {
        
        public string Id;
        
        public sbyte Type;
        
        public string Description;
        
        public int LinErr;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SDT_ConsultaNotasProtocoloOut.XML_Notas", Namespace="NFe")]
    public class SDT_ConsultaNotasProtocoloOutXML_Notas {
        
        public string CpfCnpj;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", IsNullable=true)]
        public System.Nullable<System.DateTime> DtIni;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", IsNullable=true)]
        public System.Nullable<System.DateTime> DtFin;
        
        public short TipoArq;
        
        public string Versao;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Reg20Item", IsNullable=false)]
        public SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item[] Reg20;
        
        public SDT_ConsultaNotasProtocoloOutXML_NotasReg90 Reg90;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SDT_ConsultaNotasProtocoloOut.XML_Notas.Reg20Item", Namespace="NFe")]
    public class SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item {
        
        public string TipoNf;
        
        public int NumNf;
        
        public string SerNf;
        
        public string DtEmiNf;
        
        public string DtHrGerNf;
        
        public string CodVernf;
        
        public int NumRps;
        
        public string SerRps;
        
        public string DtEmiRps;
        
        public string TipoCpfCnpjPre;
        
        public string CpfCnpjPre;
        
        public string RazSocPre;
        
        public string LogPre;
        
        public string NumEndPre;
        
        public string ComplEndPre;
        
        public string BairroPre;
        
        public string MunPre;
        
        public string SiglaUFPre;
        
        public int CepPre;
        
        public string EmailPre;
        
        public string TipoTribPre;
        
        public string DtAdeSN;
        
        public double AlqIssSN;
        
        public sbyte SitNf;
        
        public string DataCncNf;
        
        public string MotivoCncNf;
        
        public string TipoCpfCnpjTom;
        
        public string CpfCnpjTom;
        
        public string RazSocTom;
        
        public string LogTom;
        
        public string NumEndTom;
        
        public string ComplEndTom;
        
        public string BairroTom;
        
        public string MunTom;
        
        public string SiglaUFTom;
        
        public int CepTom;
        
        public string EMailTom;
        
        public string LogLocPre;
        
        public string NumEndLocPre;
        
        public string ComplEndLocPre;
        
        public string BairroLocPre;
        
        public string MunLocPre;
        
        public string SiglaUFLocpre;
        
        public int CepLocPre;
        
        public string CodSrv;
        
        public string DiscrSrv;
        
        public double VlNFS;
        
        public double VlDed;
        
        public string DiscrDed;
        
        public double VlBasCalc;
        
        public double AlqIss;
        
        public double VlIss;
        
        public double VlIssRet;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Reg30Item", IsNullable=false)]
        public SDT_ConsultaNotasProtocoloOutXML_NotasReg20ItemReg30Item[] Reg30;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SDT_ConsultaNotasProtocoloOut.XML_Notas.Reg20Item.Reg30Item", Namespace="NFe")]
    public class SDT_ConsultaNotasProtocoloOutXML_NotasReg20ItemReg30Item {
        
        public string TributoSigla;
        
        public double TributoAliquota;
        
        public double TributoValor;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SDT_ConsultaNotasProtocoloOut.XML_Notas.Reg90", Namespace="NFe")]
    public class SDT_ConsultaNotasProtocoloOutXML_NotasReg90 {
        
        public int QtdRegNormal;
        
        public double ValorNFS;
        
        public double ValorISS;
        
        public double ValorDed;
        
        public double ValorIssRet;
        
        public int QtdReg30;
        
        public double ValorTributos;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="NFe")]
    public class Sdt_CancelaNFE {
        
        public Sdt_CancelaNFELogin Login;
        
        public Sdt_CancelaNFENota Nota;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_CancelaNFE.Login", Namespace="NFe")]
    public class Sdt_CancelaNFELogin {
        
        public string CodigoUsuario;
        
        public string CodigoContribuinte;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_CancelaNFE.Nota", Namespace="NFe")]
    public class Sdt_CancelaNFENota {
        
        public string SerieNota;
        
        public int NumeroNota;
        
        public string SerieRPS;
        
        public int NumeroRps;
        
        public double ValorNota;
        
        public string MotivoCancelamento;
        
        public string PodeCancelarGuia;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="NFe")]
    public class Sdt_RetornoCancelaNFE {
        
        public bool Retorno;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Message", IsNullable=false)]
        public Sdt_RetornoCancelaNFEMessage[] Messages;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Sdt_RetornoCancelaNFE.Message", Namespace="NFe")]
    public class Sdt_RetornoCancelaNFEMessage {
        
        public string Id;
        
        public string Description;
    }
}
