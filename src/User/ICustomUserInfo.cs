using ALBELOR.ES;

namespace ALBELOR.ContextComponents.UserManagement.BC.User;

/// <summary>
/// Application-defined extra information on a user; the application hands in its own type.
/// </summary>
public interface ICustomUserInfo : ITransferObject;
