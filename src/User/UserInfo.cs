#nullable enable

using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User
{
    /// <summary>
    /// Transfer Object containing some user information.
    /// </summary>
    public record UserInfo(string FirstName, string LastName, string Email, string PhoneNumber, string Company) : ITransferObject;
}
