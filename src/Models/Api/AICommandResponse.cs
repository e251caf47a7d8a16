using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// AI 命令响应（NEXUS v3 协议）
    /// </summary>
    public class AICommandResponse
    {
        /// <summary>
        /// Short JSON key; serialised name must match the server exactly or the list deserialises
        /// empty.
        /// </summary>
        [JsonPropertyName("cmds")]
        public List<AICommand> Commands { get; set; } = new List<AICommand>();
    }
}
