namespace Torritix.Services.PHome.Objects.Serviceable
{
    /// <summary>
    /// Default contact of a group
    /// </summary>
    public class Contact
    {
        public long GroupId { get; set; }
        public UserType UserType { get; set; }
        public string EmailAddress { get; set; }
    }
}
