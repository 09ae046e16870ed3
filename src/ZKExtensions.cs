/*
 * Conversions of the codes a ZK terminal stores in its attendance records: the punch state and
 * the verification method.
 */
namespace Galderex.Devices.ZK
{
    /// <summary>
    /// These are extension methods on int, so a raw record field converts as
    /// code.AsVerificationType(multi).
    /// </summary>
    public static class ZKExtensions
    {
        /// <summary>
        /// 0 to 3 give IN, OUT, BREAK_OUT, BREAK_IN; any other code gives UNDEFINED.
        /// </summary>
        public static RegistrationTypes AsRegistrationType(this int value)
        {
            // Codes 0 to 3 map one-to-one onto the members of the same value. Negative codes and
            // 201 fall to the default too, so FAILED never comes from here.
            switch (value)
            {
                case 0:
                    return RegistrationTypes.IN;
                case 1:
                    return RegistrationTypes.OUT;
                case 2:
                    return RegistrationTypes.BREAK_OUT;
                case 3:
                    return RegistrationTypes.BREAK_IN;
                default:
                    return RegistrationTypes.UNDEFINED;
            }
        }

        /// <summary>
        /// Without multi-verification the terminal stores a single method; with it, its codes name
        /// combinations, returned as OR-ed VerificationTypes bits. Unknown codes give Undefined.
        /// </summary>
        public static VerificationTypes AsVerificationType(this int value, bool multiVerificationMode)
        {
            // These are short local names for the four bits the combination cases below OR
            // together.
            const VerificationTypes pin = VerificationTypes.Pin;
            const VerificationTypes password = VerificationTypes.Password;
            const VerificationTypes fingerprint = VerificationTypes.Fingerprint;
            const VerificationTypes card = VerificationTypes.Card;

            // In single-method codes 0 is Password, not Pin, so Pin appears only in
            // multi-verification results.
            if (!multiVerificationMode)
            {
                switch (value)
                {
                    case 0:
                        return password;
                    case 1:
                        return fingerprint;
                    case 2:
                        return card;
                    case 15:
                        return VerificationTypes.Face;
                    default:
                        return VerificationTypes.Undefined;
                }
            }

            // These are combination codes, and the OR of bits may have no named member: code 13
            // gives Pin | Password | Fingerprint = 7.
            switch (value)
            {
                case 0:
                    return fingerprint | password | card;
                case 1:
                    return fingerprint;
                case 2:
                    return pin;
                case 3:
                    return password;
                case 4:
                    return card;
                case 5:
                    return fingerprint | password;
                case 6:
                    return fingerprint | card;
                case 7:
                    return password | card;
                case 8:
                    return pin | fingerprint;
                // Codes 9 to 12 give the same bits as 5, 6, 7 and 0, so a result cannot tell those
                // code pairs apart.
                case 9:
                    return fingerprint | password;
                case 10:
                    return fingerprint | card;
                case 11:
                    return password | card;
                case 12:
                    return fingerprint | password | card;
                case 13:
                    return pin | fingerprint | password;
                case 14:
                    return fingerprint | card | pin;
                // Code 15 is Face in both modes, and Face is never combined with another bit.
                case 15:
                    return VerificationTypes.Face;
                default:
                    // Codes above 15 or below 0 give Undefined (0), the same value an unrecognised
                    // single-mode code gives.
                    return VerificationTypes.Undefined;
            }
        }
    }
}
