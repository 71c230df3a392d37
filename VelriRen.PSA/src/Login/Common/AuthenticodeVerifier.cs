/*
 * Checks the Authenticode signatures of .exe and .dll files through the AuthenticodeExaminer
 * library and logs every outcome through ClientConfig.Log. Verify handles one file: a missing path
 * throws FileNotFoundException, other extensions return quietly, and any result other than Valid
 * throws AuthenticodeVerificationException. VerifyDirectory calls Verify for each binary directly
 * in one folder and stops at the first failure. Every exception is logged and then rethrown, so
 * callers decide what a failed check means.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace VelriRen.PSA.Login.Common
{
    /// <summary>
    /// The serialization constructor lets the exception cross serialization boundaries with its
    /// message intact.
    /// </summary>
    [Serializable]
    public class AuthenticodeVerificationException : Exception, ISerializable
    {
        public AuthenticodeVerificationException()
        {
        }

        public AuthenticodeVerificationException(string message)
            : base(message)
        {
        }

        public AuthenticodeVerificationException(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
        }
    }

    public static class AuthenticodeVerifier
    {
        /// <summary>
        /// When false, an invalid signature is only logged, not thrown. It is private and no method
        /// of this class assigns it, so it stays true.
        /// </summary>
        private static bool validateSignature = true;

        /// <summary>
        /// Verify the Authenticode Signature of a single file.
        /// </summary>
        /// <param name="filePath">Path to the file to verify</param>
        public static void Verify(string filePath)
        {
            try
            {
                // Existence is checked before the extension, so a missing path of any extension
                // throws rather than being skipped.
                if (File.Exists(filePath))
                {
                    string extension = Path.GetExtension(filePath).ToLowerInvariant();
                    if (extension != ".exe" && extension != ".dll")
                    {
                        return;
                    }

                    var inspector = new AuthenticodeExaminer.FileInspector(filePath);
                    // The check runs in the library's offline revocation mode. Anything but Valid,
                    // including unsigned files, counts as a failure in the check below.
                    AuthenticodeExaminer.SignatureCheckResult signatureResult = inspector.Validate(AuthenticodeExaminer.RevocationChecking.Offline);

                    string message = $"Signature verification completed for {filePath} - Result: {signatureResult}";
                    ClientConfig.Log(message);

                    if (signatureResult != AuthenticodeExaminer.SignatureCheckResult.Valid && validateSignature)
                    {
                        string errorMessage = $"{filePath} is not properly signed";
                        ClientConfig.Log($"ERROR: Signature validation failed: {errorMessage}");
                        throw new AuthenticodeVerificationException(errorMessage);
                    }
                }
                else
                {
                    string errorMessage = $"File not found: {filePath}";
                    ClientConfig.Log($"ERROR: {errorMessage}");
                    throw new FileNotFoundException("File not found", filePath);
                }
            }
            catch (AuthenticodeVerificationException ex)
            {
                // These handlers catch the exceptions thrown in the try block itself, so each
                // failure is logged twice before the bare throw passes it on with its stack trace.
                // The specific handlers must come before the general one, or it would catch them
                // first.
                ClientConfig.Log($"ERROR: Authenticode verification exception for {filePath}: {ex.Message}");
                throw; // Re-throw signature verification exceptions as-is
            }
            catch (FileNotFoundException ex)
            {
                ClientConfig.Log($"ERROR: File not found exception for {filePath}: {ex.Message}");
                throw; // Re-throw file not found exceptions as-is
            }
            catch (Exception ex)
            {
                // Catches anything else, such as a library or I/O error while reading the file,
                // and logs its stack trace before rethrowing.
                ClientConfig.Log($"ERROR: Unexpected error during signature verification for {filePath}: {ex.Message}");
                ClientConfig.Log($"Exception stack trace: {ex.StackTrace}");
                throw; // Re-throw unexpected exceptions
            }
        }

        /// <summary>
        /// Verify signatures of all files in a directory.
        /// </summary>
        /// <param name="directoryPath">Path to the directory containing files to verify</param>
        public static void VerifyDirectory(string directoryPath)
        {
            ClientConfig.Log($"Starting signature verification for directory: {directoryPath}");
            
            try
            {
                if (!Directory.Exists(directoryPath))
                {
                    string errorMessage = $"Verification directory not found: {directoryPath}";
                    ClientConfig.Log($"ERROR: {errorMessage}");
                    throw new DirectoryNotFoundException(errorMessage);
                }

                // GetFiles lists only the top directory; subfolders are not searched.
                string[] files = Directory.GetFiles(directoryPath);
                ClientConfig.Log($"Found {files.Length} files in directory: {directoryPath}");

                int verifiedCount = 0;
                int skippedCount = 0;
                int failedCount = 0;
                
                foreach (var file in files)
                {
                    try
                    {
                        string extension = Path.GetExtension(file).ToLowerInvariant();
                        // Filtering here lets non-binaries be counted as skipped; Verify would
                        // otherwise return on them without a trace in the counts.
                        if (extension == ".exe" || extension == ".dll")
                        {
                            Verify(file);
                            verifiedCount++;
                        }
                        else
                        {
                            skippedCount++;
                        }
                    }
                    catch (AuthenticodeVerificationException ex)
                    {
                        // Rethrowing ends the loop at the first failing file. The completion line
                        // is therefore only logged when every binary passed.
                        failedCount++;
                        ClientConfig.Log($"ERROR: Signature verification failed for file in directory batch: {file} - {ex.Message}");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        failedCount++;
                        ClientConfig.Log($"ERROR: Unexpected error verifying file in directory batch: {file} - {ex.Message}");
                        ClientConfig.Log($"Exception stack trace: {ex.StackTrace}");
                        throw;
                    }
                }
                
                string completionMessage = $"Directory signature verification completed for: {directoryPath} - " +
                                         $"Verified: {verifiedCount}, Skipped: {skippedCount}, Failed: {failedCount}";
                ClientConfig.Log(completionMessage);
            }
            catch (DirectoryNotFoundException ex)
            {
                // Exceptions rethrown from the loop fall through to the general handler below, so
                // a failing file is logged once more at directory level.
                ClientConfig.Log($"ERROR: Directory not found exception for {directoryPath}: {ex.Message}");
                throw; // Re-throw directory not found exceptions as-is
            }
            catch (Exception ex)
            {
                ClientConfig.Log($"ERROR: Unexpected error during directory signature verification for {directoryPath}: {ex.Message}");
                ClientConfig.Log($"Exception stack trace: {ex.StackTrace}");
                throw; // Re-throw unexpected exceptions
            }
        }
    }
}
