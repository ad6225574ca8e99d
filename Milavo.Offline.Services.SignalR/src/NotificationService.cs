/*
 * Turns common entities into shared DTOs with the injected mapper and broadcasts them to every
 * client connected to AuthHub, one named event per method. The hub context lets this class push
 * messages from outside a hub, so services that hold it can announce changes. Each method wraps
 * mapping and sending in one try block, then logs and swallows any exception, so a failed
 * broadcast does not fail the caller's work. Calls share no state beyond the injected services, so
 * they can come in any order.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Services.SignalR.Hubs;
using Milavo.Offline.Shared.Communication.DTO;

namespace Milavo.Offline.Services.SignalR;

public class NotificationService
{
    private readonly IHubContext<AuthHub> _hubContext;
    private readonly ILogger<NotificationService> _logger;
    private readonly IMapper _mapper;

    public NotificationService(
        IHubContext<AuthHub> hubContext,
        ILogger<NotificationService> logger,
        IMapper mapper)
    {
        // Null dependencies fail here at construction, rather than inside a broadcast where the
        // catch would only log them.
        _hubContext = hubContext ?? throw new ArgumentNullException(nameof(hubContext));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public async Task UpdateAccountAsync(Account account)
    {
        try
        {
            // Mapping sits inside the try, so a mapping error is logged the same way as a send
            // error.
            var acc = _mapper.Map<AccountDTO>(account);
            // Clients.All reaches every connection, not only the account's owner, and the awaited
            // task covers dispatch, not receipt by clients.
            await _hubContext.Clients.All.SendAsync("UpdateAccount", acc);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending UpdateAccount event.");
        }
    }

    public async Task UpdateTakenExamAsync(TakenExam takenExam)
    {
        try
        {
            var te = _mapper.Map<TakenExamDTO>(takenExam);
            await _hubContext.Clients.All.SendAsync("UpdateTakenExam", te);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending UpdateTakenExam event.");
        }
    }

    public async Task RemoveTakenExamAsync(TakenExam takenExam)
    {
        try
        {
            var te = _mapper.Map<TakenExamDTO>(takenExam);
            // Removal sends the full DTO in the same shape as the update event, so only the event
            // name tells clients which one happened.
            await _hubContext.Clients.All.SendAsync("RemoveTakenExam", te);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending RemoveTakenExam event.");
        }
    }

    public async Task UpdateCompletedUnitAsync(CompletedUnit completedUnit)
    {
        try
        {
            var cu = _mapper.Map<CompletedUnitDTO>(completedUnit);
            await _hubContext.Clients.All.SendAsync("UpdateCompletedUnit", cu);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending UpdateCompletedUnit event.");
        }
    }

    public async Task RemoveCompletedUnitAsync(CompletedUnit completedUnit)
    {
        try
        {
            var cu = _mapper.Map<CompletedUnitDTO>(completedUnit);
            await _hubContext.Clients.All.SendAsync("RemoveCompletedUnit", cu);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending RemoveCompletedUnit event.");
        }
    }

    public async Task UpdateFileSyncUpdate(string message)
    {
        try
        {
            await _hubContext.Clients.All.SendAsync("FileSyncUpdate", message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending FileSyncUpdate event.");
        }
    }

    public async Task OnlineStatus(bool online)
    {
        try
        {
            await _hubContext.Clients.All.SendAsync("OnlineStatus", online);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending OnlineStatus event.");
        }
    }
}
