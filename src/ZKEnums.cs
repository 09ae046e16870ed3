/*
 * Codes the ZK SDK takes or returns: counter codes for GetDeviceStatus, the enroll-data code that
 * deletes a whole user, template flags, biometric table types, data file kinds and message tags.
 */
namespace Galderex.Devices.ZK
{
    public enum ZKCounterType
    {
        AdminCount = 1,
        UserCount = 2,
        FingerprintCount = 3,
        ManipulationLog = 5,
        AttenceLog = 6,
        MaximumFingerprint = 7,
        MaximumUser = 8,
        FaceCount = 21,
        MaximumFaceCount = 22
    }

    public enum ZKEnrollDataType
    {
        EnrollAll = 12
    }

    public enum FlagType
    {
        Legal = 1,
        Duress = 3
    }

    /// <summary>
    /// The Type column of the Pers_Biotemplate table.
    /// </summary>
    public enum BioType
    {
        Fingerprint = 1,
        Face = 2,
        PalmVein = 8
    }

    public enum DataFileType
    {
        User,
        OperationLog,
        FingerprintTemplates,
        Sms,
        UserExtended,
        WorkCode
    }

    /// <summary>
    /// The tag byte of a terminal message record.
    /// </summary>
    public enum MessageType
    {
        Public = 0xFD,
        Private = 0xFE
    }
}
