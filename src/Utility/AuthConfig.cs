namespace SOLRITRA.Web.Utility
{
    /// <summary>
    /// The "AuthConfig" settings. AesSecret is the key shared with the backend for the encrypted
    /// claims of its tokens.
    /// </summary>
    public class AuthConfig
    {
        public string? AesSecret { get; set; }
    }
}
