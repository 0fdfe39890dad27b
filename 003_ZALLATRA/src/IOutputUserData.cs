namespace ZALLATRA
{
    /// <summary>
    /// This interface should only be used when a TaskData class has a UserData property that needs to be sent to the server.
    /// Use this interface wherever the UserData class is used in TaskData class.
    /// </summary>
    public interface IOutputUserData
    {
    }
}
