/*
 * Declares a fault category enumeration and a mutable struct that pairs two strings.
 */
namespace VelriRen.Common
{
  public enum PsaFaultExceptionType
  {
    /// <summary>
    /// Values are consecutive from 0, so FieldMaxLength is 16.
    /// </summary>
    SaveConflict = 0,
    GeneralSaveError,
    RecordNotFoundError,
    MultilineNameNotFoundError,
    CompanyNotFoundError,
    Misconfigured,
    UserNotAuthenticated,
    CannotDeleteRecordError,
    SecurityError,
    SSRSServerError,
    TimeOut,
    Other,
    FileNotFound,
    MissingField,
    InvalidField,
    GeneralApi,
    FieldMaxLength
  }

  public struct ExceptionDetails
  {
    public string text;
    public string type;
  }
}
