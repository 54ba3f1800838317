using Newtonsoft.Json;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Represents a MessageBoxResourceConfig instance for handling user session resource configuration needed for message box automation
    /// </summary>
    public class MessageBoxResourceConfig
    {
        /// <summary>
        /// Serialized name of the message box title.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Serialized name of the message box message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Serialized name of the message box icon type.
        /// </summary>
        [JsonProperty("icon")]
        public string Icon { get; set; }
    }
}
