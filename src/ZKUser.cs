/*
 * A user as stored on a ZK terminal, with the privilege and fingerprint types it holds.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Galderex.Common.BusinessObjects;

using Galderex.Extensions.Extensions;

namespace Galderex.Devices.ZK
{
    public class ZKUser : BusinessObject
    {
        /// <summary>
        /// A null fingerprint list becomes an empty one, so reads can add to it.
        /// </summary>
        public ZKUser(string id, string name, bool onDevice, bool enabled, ZKPrivilege privilege,
            List<ZKFingerprint> fingerprints, VerificationTypes verificationType, string password)
        {
            ID = id;
            Name = name;
            OnDevice = onDevice;
            Enabled = enabled;
            Privilege = privilege;
            Fingerprints = fingerprints ?? new List<ZKFingerprint>();
            VerificationType = verificationType;
            Password = password;
        }

        public ZKUser(int internalId, string id, string name, bool onDevice, bool enabled, ZKPrivilege privilege,
            List<ZKFingerprint> fingerprints, VerificationTypes verificationType, string password, long? cardNumber)
            : this(id, name, onDevice, enabled, privilege, fingerprints, verificationType, password)
        {
            InternalId = internalId;
            CardNumber = cardNumber;
        }

        [Required]
        public string ID { get; set; }

        /// <summary>
        /// The terminal's own record number for the user, read from the user data file.
        /// </summary>
        public int InternalId { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public bool Enabled { get; set; }
        public ZKPrivilege Privilege { get; set; }
        public List<ZKFingerprint> Fingerprints { get; set; }
        public string Face { get; set; }
        public string[] Palm { get; set; }
        public long? CardNumber { get; set; }
        public bool OnDevice { get; }
        public VerificationTypes VerificationType { get; }
    }

    public class ZKPrivilege
    {
        /// <summary>
        /// A value that is no ZKPrivilegeType member gives Unknown.
        /// </summary>
        public ZKPrivilege(int value)
        {
            PrivilegeType = value.AsEnumeratorType(ZKPrivilegeType.Unknown);
        }

        public ZKPrivilege(ZKPrivilegeType privilegeType)
        {
            PrivilegeType = privilegeType;
        }

        public ZKPrivilegeType PrivilegeType { get; }
    }

    public class ZKFingerprint
    {
        /// <summary>
        /// The finger slot, 0 to 9.
        /// </summary>
        public int Index { get; set; }
        public string Template { get; set; }
        public ZKFingerprintVersion Version { get; set; }
    }
}
