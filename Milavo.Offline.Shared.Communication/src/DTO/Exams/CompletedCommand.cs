/*
 * Plain settable message setting a unit's completed flag for one user.
 */
using System;

namespace Milavo.Offline.Shared.Communication.DTO.Exams;

public class CompletedCommand
{
  public int Unit { get; set; }
  public Guid User { get; set; }
  public bool Value { get; set; }
}
