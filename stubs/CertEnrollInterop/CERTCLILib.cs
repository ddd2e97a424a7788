// Stand-in for the interop declarations of Windows' certificate-services client type library (CertCli,
// namespace CERTCLILib): only the coclass interfaces and members that SmartCardTasks uses, with no
// implementation. Their objects come from COM activation, which Mono does not implement. A VARIANT
// result is dynamic, as the compiler makes it for an embedded interop type.
namespace CERTCLILib
{
    public interface CCertConfig
    {
        int Reset(int index);
        int Next();
        string GetField(string strFieldName);
        string GetConfig(int flags);
    }

    public interface CCertRequest
    {
        int Submit(int flags, string strRequest, string strAttributes, string strConfig);
        int RetrievePending(int requestId, string strConfig);
        int GetLastStatus();
        int GetRequestId();
        string GetDispositionMessage();
        string GetCertificate(int flags);
        dynamic GetCAProperty(string strConfig, int propId, int propIndex, int propType, int flags);
    }
}
