/*
 * Base class of the library's domain objects: an error flag that long operations set, and
 * validation of the object's data annotation attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Galderex.Common.BusinessObjects
{
    public abstract class BusinessObject
    {
        public bool ErrorOccured { get; set; }

        /// <summary>
        /// Checks every property's validation attributes, so a [Required] string that is null or
        /// empty fails.
        /// </summary>
        public virtual bool Validate()
        {
            return Validator.TryValidateObject(this, new ValidationContext(this), null, true);
        }
    }
}
