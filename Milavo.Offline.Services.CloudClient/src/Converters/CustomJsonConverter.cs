/*
 * Reads the cloud account JSON into an AccountResponse by walking a JsonDocument by hand.
 * Top-level uid, typeID, name and users are required, and each user needs only uid. The courses
 * section is flattened into one Course per id. Writing is not supported.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Milavo.Offline.Services.CloudClient.Models;

namespace Milavo.Offline.Services.CloudClient.Converters;

public class CustomJsonConverter : JsonConverter<AccountResponse>
{
    public override AccountResponse? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // ParseValue consumes exactly one JSON value and leaves the reader after it; disposing the
        // document returns its pooled buffers.
        using (var document = JsonDocument.ParseValue(ref reader))
        {
            var root = document.RootElement;
            // A missing required key throws KeyNotFoundException and a bad uid fails Guid.Parse,
            // so the whole read fails; only a JSON null name becomes UNKNOWN.
            var result = new AccountResponse
            {
                Uid = Guid.Parse(root.GetProperty("uid").GetString()!),
                TypeId = root.GetProperty("typeID").GetInt32(),
                Name = root.GetProperty("name").GetString() ?? "UNKNOWN",
                Users = new List<AccountUser>(),
                Courses = new List<Course>()
            };

            #region | Users |

            var usersElement = root.GetProperty("users");
            foreach (var item in usersElement.EnumerateArray())
            {
                // Absent optional keys give null, but a key present with the wrong JSON kind, such
                // as a string mobile, still throws.
                var user = new AccountUser
                {
                    Uid = Guid.Parse(item.GetProperty("uid").GetString()!),
                    TypeId = item.TryGetProperty("typeID", out var id) ? id.GetInt32() : null,
                    FirstName = item.TryGetProperty("fname", out var fname) ? fname.GetString() : null,
                    LastName = item.TryGetProperty("lname", out var lname) ? lname.GetString() : null,
                    Email = item.TryGetProperty("email", out var val) ? val.GetString() : null,
                    Mobile = item.TryGetProperty("mobile", out var m) ? m.GetInt64() : null,
                    Password = item.TryGetProperty("pwd", out var p) ? p.GetString() : null,
                    IsMale = item.TryGetProperty("isMale", out var g) ? g.GetBoolean() : null,
                    Courses = item.TryGetProperty("courses", out var cs) ? JsonSerializer.Deserialize<List<int>>(cs.GetRawText()) : null
                };

                result.Users.Add(user);
            }

            #endregion

            #region | Courses |

            // Any failure in the courses section is caught and ignored: ids added before it stay,
            // and the account is returned with a partial or empty list.
            try
            {
                var cs = root.GetProperty("courses");
                foreach (var c in cs.EnumerateArray())
                {
                    var date = c.GetProperty("expire").GetString();
                    var ids = c.GetProperty("ids");

                    // For {"expire": E, "ids": [3, 7]} this adds two Course entries, IDs 3 and 7,
                    // both with the date parsed from E.
                    foreach (var item in ids.EnumerateArray())
                    {
                        var id = item.GetInt32();
                        var course = new Course { ID = id, Expiry = DateOnly.Parse(date!) };
                        result.Courses.Add(course);
                    }
                }
            }
            catch
            {
            }

            #endregion

            return result;
        }
    }

    public override void Write(Utf8JsonWriter writer, AccountResponse value, JsonSerializerOptions options)
    {
        throw new NotSupportedException();
    }
}
