/*
 * Two user kinds, numbered from 1, so the default value 0 matches neither.
 */
namespace Milavo.Offline.Services.Common.Entities;

public enum UserType
{
    Parent = 1,
    Child = 2
}
