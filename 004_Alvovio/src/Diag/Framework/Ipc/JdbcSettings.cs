namespace Alvovio.Diag.Framework.Ipc
{
    /// <summary>What the Java side needs to open the database through its JDBC driver.</summary>
    public class JdbcSettings
    {
        public string Driver { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>The JDBC settings with what starts the Java side: the java executable and the driver's jars.</summary>
    public class JdbcSettingsDotNet
    {
        public string Java { get; set; }
        public string Jars { get; set; }
        public JdbcSettings JdbcSettings { get; set; }
    }
}
