using System.ServiceModel;

namespace KNmPaichBD.ServiceReference
{
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPaichWCF", SessionMode = SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IKNmPaichWCF
    {
        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AS_ApplyUpdates",
            ReplyAction = "http://kactus/IKNmPaichWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AS_GetRecords",
            ReplyAction = "http://kactus/IKNmPaichWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AS_DataRequest",
            ReplyAction = "http://kactus/IKNmPaichWCF/AS_DataRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AS_GetProviderNames",
            ReplyAction = "http://kactus/IKNmPaichWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AS_GetParams",
            ReplyAction = "http://kactus/IKNmPaichWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AS_RowRequest",
            ReplyAction = "http://kactus/IKNmPaichWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AS_Execute",
            ReplyAction = "http://kactus/IKNmPaichWCF/AS_ExecuteResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/ProgramLogin",
            ReplyAction = "http://kactus/IKNmPaichWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/Generic",
            ReplyAction = "http://kactus/IKNmPaichWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/BuscarFechaServidor",
            ReplyAction = "http://kactus/IKNmPaichWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/ActualizarSalidas",
            ReplyAction = "http://kactus/IKNmPaichWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/BuscarPathProgramaArreglo",
            ReplyAction = "http://kactus/IKNmPaichWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/GenerarRMT",
            ReplyAction = "http://kactus/IKNmPaichWCF/GenerarRMTResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/AsignaEmpresa",
            ReplyAction = "http://kactus/IKNmPaichWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPaichWCF/EjecutarSQL",
            ReplyAction = "http://kactus/IKNmPaichWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
