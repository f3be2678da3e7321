/*
 * Holds a message meant to be shown to the user.
 */
namespace GarreTro.Core.Error {
    public class UserError {
        public string Message { get; set; }
    }
}
