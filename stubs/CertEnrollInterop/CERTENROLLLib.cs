// Stand-in for the interop declarations of Windows' certificate-enrollment type library (CertEnroll,
// namespace CERTENROLLLib): only the interfaces, coclass interfaces and enums that SmartCardTasks uses,
// with no implementation, as an interop assembly holds them. The objects come from COM activation
// (Marshal.GetTypeFromCLSID, Type.GetTypeFromProgID), which Mono does not implement, so under Mono no
// object ever stands behind these. Enum values are the Windows SDK's. A VARIANT result is dynamic, as
// the compiler makes it for an embedded interop type.
using System.Collections;

namespace CERTENROLLLib
{
    public enum X509CertificateEnrollmentContext
    {
        ContextUser = 1
    }

    public enum X509EnrollmentAuthFlags
    {
        X509AuthKerberos = 2
    }

    public enum X509EnrollmentPolicyLoadOption
    {
        LoadOptionReload = 2
    }

    public enum EnrollmentTemplateProperty
    {
        TemplatePropCommonName = 1,
        TemplatePropCryptoProviders = 4,
        TemplatePropHashAlgorithm = 22
    }

    public enum X509KeySpec
    {
        XCN_AT_KEYEXCHANGE = 1
    }

    public enum X509PrivateKeyProtection
    {
        XCN_NCRYPT_UI_PROTECT_KEY_FLAG = 1
    }

    public enum ObjectIdGroupId
    {
        XCN_CRYPT_HASH_ALG_OID_GROUP_ID = 1
    }

    public enum ObjectIdPublicKeyFlags
    {
        XCN_CRYPT_OID_INFO_PUBKEY_ANY = 0
    }

    public enum AlgorithmFlags
    {
        AlgorithmFlagsNone = 0
    }

    public enum InstallResponseRestrictionFlags
    {
        AllowUntrustedRoot = 4
    }

    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64 = 1
    }

    public interface IX509EnrollmentPolicyServer
    {
        void Initialize(string bstrPolicyServerUrl, string bstrPolicyServerId, X509EnrollmentAuthFlags authFlags, bool fIsUnTrusted, X509CertificateEnrollmentContext context);
        void SetCredential(int hWndParent, X509EnrollmentAuthFlags flag, string strCredential, string strPassword);
        void LoadPolicy(X509EnrollmentPolicyLoadOption option);
        IX509CertificateTemplates GetTemplates();
    }

    /// <summary>The policy server's templates, enumerated as IX509CertificateTemplate.</summary>
    public interface IX509CertificateTemplates : IEnumerable
    {
    }

    public interface IX509CertificateTemplate
    {
        dynamic this[EnrollmentTemplateProperty property] { get; }
    }

    public interface IX509CertificateRequestPkcs10V2
    {
        bool Silent { get; set; }
        CX509PrivateKey PrivateKey { get; }
        CObjectId HashAlgorithm { get; set; }
        void InitializeFromTemplate(X509CertificateEnrollmentContext context, IX509EnrollmentPolicyServer pPolicyServer, IX509CertificateTemplate pTemplate);
        void InitializeFromPrivateKeyTemplate(X509CertificateEnrollmentContext context, CX509PrivateKey pPrivateKey, IX509EnrollmentPolicyServer pPolicyServer, IX509CertificateTemplate pTemplate);
    }

    public interface CX509PrivateKey
    {
        int Length { get; set; }
        X509KeySpec KeySpec { get; set; }
        bool MachineContext { get; set; }
        CCspInformations CspInformations { get; set; }
        X509PrivateKeyProtection KeyProtection { get; set; }
        bool LegacyCsp { get; set; }
        string ProviderName { get; set; }
        string ContainerName { get; set; }
        string ReaderName { get; set; }
        void Create();
    }

    public interface CCspInformation
    {
        void InitializeFromName(string strName);
    }

    public interface CCspInformations
    {
        void Add(CCspInformation pVal);
    }

    public interface CObjectId
    {
        void InitializeFromAlgorithmName(ObjectIdGroupId groupId, ObjectIdPublicKeyFlags keyFlags, AlgorithmFlags algFlags, string strAlgorithmName);
    }

    public interface IX509Enrollment2
    {
        string CreateRequest(EncodingType encoding);
    }

    public interface CX509Enrollment : IX509Enrollment2
    {
        void Initialize(X509CertificateEnrollmentContext context);
        void InitializeFromRequest(IX509CertificateRequestPkcs10V2 pRequest);
        void InstallResponse(InstallResponseRestrictionFlags restrictions, string strResponse, EncodingType encoding, string strPassword);
    }
}
