namespace Torritix.Services.PHome.Objects
{
    /// <summary>
    /// Contact user type
    /// </summary>
    public enum UserType
    {
        PRIMARY,
        ALTERNATE
    }
}
