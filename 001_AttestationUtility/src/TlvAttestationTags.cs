/// <summary>
/// Tag numbers for the TLV entries, counted up from 0x7BFF: InData is 0x7C00, EpidGroupId at Nonce
/// + 2 (0x7C04) leaves 0x7C03 unused, and PolicyVersion at PolicyHash + 7 (0x7C0F) lands just after
/// the EpidVers to SignedEkaeBlock run (0x7C09 to 0x7C0E), with TrustId and SVN after it; Version
/// is 0x7CEF.
/// </summary>
internal class TlvAttestationTags
{
    public const short TagsBase = 0x7BFF;
    public const short InData = TagsBase + 0x1;
    public const short SigRl = InData + 0x1;
    public const short Nonce = SigRl + 0x1;
    public const short EpidGroupId = Nonce + 0x2;
    public const short SigRlHash = EpidGroupId + 0x1;
    public const short PubKeyHash = SigRlHash + 0x1;
    public const short AppletId = PubKeyHash + 0x1;
    public const short PolicyHash = AppletId + 0x1;
    public const short PolicyVersion = PolicyHash + 0x7;
    public const short EpidVers = PolicyHash + 0x1;
    public const short SigRlVers = EpidVers + 0x1;
    public const short EpidGrpCert = SigRlVers + 0x1;
    public const short EkaeBlock = EpidGrpCert + 0x1;
    public const short EpidSig = EkaeBlock + 0x1;
    public const short SignedEkaeBlock = EpidSig + 0x1;
    public const short TrustId = PolicyVersion + 0x1;
    public const short SVN = TrustId + 0x1;
    public const short Version = TagsBase + 0xF0; // (31983)
}
