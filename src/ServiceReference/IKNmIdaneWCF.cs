/*
 * Describes the remote service contract that KNmIdane reaches through its channel: one operation
 * for each provider, login, query and utility call it forwards. Each operation is bound to fixed
 * request and reply action names that must match the server's. Parameters typed object can carry
 * object arrays, and ref and out values come back in the reply message. Changing a signature, an
 * action name or the contract namespace breaks calls to a server that has not changed in the same
 * way.
 */
namespace KNmIdaneBD.ServiceReference {
    
    
    /// <summary>
    /// SessionMode.Required demands a binding with sessions, so all calls on one channel share a
    /// session. A channel rebuilt by Set_Appserver starts another session, and InicializaServer
    /// logs in again after building it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmIdaneWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmIdaneWCF {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets the serializer accept an object array wherever a
        /// parameter or result is typed object, such as Delta, OwnerData and the returned value.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmIdaneWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is typed as an array here, which is why AS_GetRecords wraps a single value before
        /// sending it; the array the service returns through ref is not passed on by the wrapper.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmIdaneWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmIdaneWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <summary>
        /// Unlike most operations, this one declares no object array known type.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmIdaneWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AS_GetParams", ReplyAction="http://kactus/IKNmIdaneWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmIdaneWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AS_Execute", ReplyAction="http://kactus/IKNmIdaneWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Returns a result code. The wrapper raises a result of 1 as an exception only for a
        /// replayed login, and returns 0 itself when the channel fails.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/ProgramLogin", ReplyAction="http://kactus/IKNmIdaneWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/Generic", ReplyAction="http://kactus/IKNmIdaneWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// The server's DateTime is passed back to COM unchanged by the wrapper.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmIdaneWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmIdaneWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmIdaneWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/GenerarRMT", ReplyAction="http://kactus/IKNmIdaneWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmIdaneWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Takes an input array and returns a result code, an output array and error text. The
        /// wrapper sends the same input again after a communication failure and a fresh login.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIdaneWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmIdaneWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
