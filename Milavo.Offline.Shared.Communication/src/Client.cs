/*
 * Connects to the local service's SignalR hub on localhost at the tenant port, with automatic
 * reconnect, and starts the connection lazily on the first call. Before each call to the hub, it
 * resolves the account: the one from this instance's last successful login, else the token
 * storage's. With no account, the call makes no request and returns null or nothing. Pushes from
 * the hub are passed on through the instance's events. Completed-unit and taken-exam pushes are
 * merged into two static collections that all instances share.
 */
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.SignalR.Client;
using Milavo.Offline.Shared.Communication.DTO;
using Milavo.Offline.Shared.Communication.DTO.Exams;

namespace Milavo.Offline.Shared.Communication;

public class Client : IClient
{
    /// <summary>
    /// Kept current from the hub's events for every client of the station, whichever account is
    /// loaded.
    /// </summary>
    public static ObservableCollection<CompletedUnitDTO> CompletedUnits { get; } = new();
    /// <summary>
    /// Shared like CompletedUnits, but entries are matched by Id alone.
    /// </summary>
    public static ObservableCollection<TakenExamDTO> TakenExams { get; } = new();

    public event Action<AccountDTO>? UpdateAccount;
    public event Action<string>? FileSyncUpdate;
    public event Action<bool>? OnlineStatus;

    private readonly ITokenStorageService _tokenStorage;
    private readonly HubConnection _connection;
    /// <summary>
    /// Lets one caller at a time check and start the connection, so that concurrent first calls
    /// don't both call StartAsync on the same connection.
    /// </summary>
    private readonly SemaphoreSlim _connecting = new(1, 1);
    /// <summary>
    /// Set only by a successful login on this instance. Until then, every call falls back to the
    /// token storage.
    /// </summary>
    private Guid? _accountUID;

    public Client(ITokenStorageService tokenStorage)
    {
        _tokenStorage = tokenStorage ?? throw new ArgumentNullException(nameof(tokenStorage));
        _connection = new HubConnectionBuilder()
            .WithUrl($"http://localhost:{TenantTools.TenantPort}/authhub")
            .WithAutomaticReconnect()
            .Build();

        // The handlers are registered before the connection can start, so no push arrives
        // unhandled. A push with no subscriber to the event is dropped.
        _connection.On<AccountDTO>("UpdateAccount", account => UpdateAccount?.Invoke(account));
        _connection.On<string>("FileSyncUpdate", message => FileSyncUpdate?.Invoke(message));
        _connection.On<bool>("OnlineStatus", online => OnlineStatus?.Invoke(online));
        // A completed unit is keyed by account, course, unit and user together. The same unit
        // completed by two users therefore makes two entries.
        _connection.On<CompletedUnitDTO>("UpdateCompletedUnit", cu => Upsert(CompletedUnits, cu, SameCompletedUnit));
        _connection.On<CompletedUnitDTO>("RemoveCompletedUnit", cu => Remove(CompletedUnits, cu, SameCompletedUnit));
        _connection.On<TakenExamDTO>("UpdateTakenExam", te => Upsert(TakenExams, te, (a, b) => a.Id == b.Id));
        _connection.On<TakenExamDTO>("RemoveTakenExam", te => Remove(TakenExams, te, (a, b) => a.Id == b.Id));
    }

    public async Task<AccountDTO?> AccountLoginAsync(string username, string password)
    {
        var account = await (await ConnectedAsync()).InvokeAsync<AccountDTO?>("AccountLogin", username, password);
        // A null result leaves any earlier account in effect for later calls.
        if (account != null)
        {
            _accountUID = account.Uid;
        }
        return account;
    }

    public async Task<AccountDTO?> GetAccountAsync()
    {
        var accountUID = await AccountUIDAsync();
        if (accountUID == null) return null;
        return await (await ConnectedAsync()).InvokeAsync<AccountDTO?>("GetAccount", accountUID.Value);
    }

    public async Task DeleteAccountAsync()
    {
        var accountUID = await AccountUIDAsync();
        if (accountUID == null) return;
        await (await ConnectedAsync()).InvokeAsync("DeleteAccount", accountUID.Value);
    }

    public async Task Completed(int courseId, int unitId, Guid userUid, bool value)
    {
        var accountUID = await AccountUIDAsync();
        if (accountUID == null) return;
        // InvokeAsync passes its arguments by position, so this order (course, account, unit,
        // user, value) must match the hub method's parameters.
        await (await ConnectedAsync()).InvokeAsync("Completed", courseId, accountUID.Value, unitId, userUid, value);
    }

    public async Task SetUnitSync(int unitId, bool synced)
    {
        var accountUID = await AccountUIDAsync();
        if (accountUID == null) return;
        await (await ConnectedAsync()).InvokeAsync("SetUnitSync", accountUID.Value, unitId, synced);
    }

    public async Task ExamEnded(UserExamFromLocalApp exam)
    {
        var accountUID = await AccountUIDAsync();
        if (accountUID == null) return;
        await (await ConnectedAsync()).InvokeAsync("ExamEnded", accountUID.Value, exam);
    }

    /// <summary>
    /// The token from storage is used directly as the account UID.
    /// </summary>
    private async Task<Guid?> AccountUIDAsync() => _accountUID ?? await _tokenStorage.GetTokenAsync();

    private async Task<HubConnection> ConnectedAsync()
    {
        await _connecting.WaitAsync();
        try
        {
            // Only a Disconnected connection is started. One that is connecting or reconnecting is
            // returned as it is, without waiting for it.
            if (_connection.State == HubConnectionState.Disconnected)
            {
                await _connection.StartAsync();
            }
        }
        finally
        {
            // Released in finally, so a failed StartAsync, whose exception reaches the caller,
            // doesn't leave later callers waiting on the semaphore forever.
            _connecting.Release();
        }
        return _connection;
    }

    private static bool SameCompletedUnit(CompletedUnitDTO a, CompletedUnitDTO b) =>
        a.AccountUID == b.AccountUID && a.CourseID == b.CourseID && a.UnitID == b.UnitID && a.UserUID == b.UserUID;

    // The collections are shared by every client in the process, and each client's events arrive
    // on its own connection's thread, so changes are made one at a time.
    private static void Upsert<T>(ObservableCollection<T> items, T item, Func<T, T, bool> same)
    {
        lock (items)
        {
            // Only the first match is replaced. Setting through the indexer raises a Replace
            // change at the same index rather than a Remove followed by an Add.
            var existing = items.FirstOrDefault(i => same(i, item));
            if (existing == null)
            {
                items.Add(item);
            }
            else
            {
                items[items.IndexOf(existing)] = item;
            }
        }
    }

    private static void Remove<T>(ObservableCollection<T> items, T item, Func<T, T, bool> same)
    {
        lock (items)
        {
            // The matches are copied with ToList first, because removing items while enumerating
            // the collection would throw. Every match is removed, not just the first.
            foreach (var existing in items.Where(i => same(i, item)).ToList())
            {
                items.Remove(existing);
            }
        }
    }
}
