using System;
using System.ComponentModel.DataAnnotations;
using DataAnnotationsExtensions;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Attempts and IsValid are plain fields, and nothing here applies MaxRetryAttempts or
    /// HoursBeforeInvalid. With the 3-hour limit, a request made at 09:00 lapses at 12:00.
    /// </summary>
    public class PasswordResetRequest
    {
        /// <summary>
        /// Maximum attempts allowed to reset password
        /// </summary>
        public const int MaxRetryAttempts = 3;
        /// <summary>
        /// Hours before password reset code is invalid
        /// </summary>
        public const int HoursBeforeInvalid = 3;

        #region Database Mapping

        [Key]
        public int Id { get; set; }

        [Required]
        [Email]
        public string Username { get; set; }

        [Required]
        public string RequestedByIP { get; set; }

        [Required]
        public DateTime RequestedOn { get; set; }

        public string ConfirmedByIP { get; set; }

        /// <summary>
        /// Stays null until the request is confirmed, as does ConfirmedByIP.
        /// </summary>
        public DateTime? ConfirmedOn { get; set; }

        [Display(AutoGenerateField = false, AutoGenerateFilter = false)]
        public int Salt { get; set; }

        public string ConfirmationCode { get; set; }

        /// <summary>
        /// Attempts to reset the password. Is limited to three attempts
        /// </summary>
        public int Attempts { get; set; }

        /// <summary>
        /// Is the request still valid?
        /// </summary>
        public Boolean IsValid { get; set; }

        #endregion

    }
}
