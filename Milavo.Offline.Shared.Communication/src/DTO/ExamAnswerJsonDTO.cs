/*
 * Maps one exam answer to JSON with short keys: "t" carries the text and "v" the correctness flag.
 */
using System.Text.Json.Serialization;

namespace Milavo.Offline.Shared.Communication.DTO
{
    public class ExamAnswerJsonDTO : DTOBase
    {
        [JsonPropertyName("t")]
        public string Text { get; set; }

        [JsonPropertyName("v")]
        public bool IsCorrect { get; set; }

        [JsonPropertyName("score")]
        public int Score { get; set; }

        public ExamAnswerJsonDTO() 
        {
        }
    }
}
