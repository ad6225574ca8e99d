/*
 * Keeps the signed-in account as observable state for bound UI, loading it from the client by
 * login or by a current-account call and clearing it after deletion. The constructor subscribes to
 * three client events: online status and sync messages set properties directly, while account
 * pushes are merged into the loaded account on the application dispatcher. The merge walks
 * account, users, courses, chapters, units and their attachments, article and video, copying
 * fields in place. It matches children by Uid or Id, adds unmatched source items and removes
 * target items the source lacks. Pushes that arrive before an account is loaded, or that carry
 * another Uid, are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using CommunityToolkit.Mvvm.ComponentModel;
using Milavo.Offline.Shared.Communication;
using Milavo.Offline.Shared.Communication.DTO;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace MauiClient.Repositories;

public partial class DataRepository : ObservableObject
{
    private readonly IClient _client;
    private readonly ILogger<DataRepository> _logger;
    private readonly ITokenStorageService _tokenStorage;
    private readonly AutoMapper.IMapper _mapper;
    /// <summary>
    /// Backs the generated Account property. It is null until a load succeeds and again after
    /// DeleteAccount, and while it is null, account pushes are ignored.
    /// </summary>
    [ObservableProperty] private AccountDTO? account;
    /// <summary>
    /// Holds the latest message from FileSyncUpdate, which replaces it whole each time.
    /// </summary>
    [ObservableProperty] private string syncStatus;
    [ObservableProperty] private bool loading;

    /// <summary>
    /// The loaded account's users; raised as "Users" when the account's users are merged.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<UserDTO>? Users => Account?.Users;
     
    /// <summary>
    /// The generated Online setter also raises change notices for OnlineColor and
    /// OnlineColorString, so indicators bound to them refresh with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OnlineColor), nameof(OnlineColorString))]
    private bool online;
    public DataRepository(
        IClient client,
        ILogger<DataRepository> logger,
        ITokenStorageService tokenStorage)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _tokenStorage = tokenStorage ?? throw new ArgumentNullException(nameof(tokenStorage));

        // These subscriptions are the only way event data reaches this object; each handler writes
        // straight into observable state.
        _client.UpdateAccount += UpdateAccount;
        _client.FileSyncUpdate += FileSyncUpdate;
        _client.OnlineStatus += OnlineStatus;
    }

    private void OnlineStatus(bool online)
    {
       // Runs on whatever thread raises the event, unlike the account merge, which is dispatched.
       Online = online;
    }
    /// <summary>
    /// Light green when online, light coral when offline; OnlineColorString gives a fixed label for
    /// each of the same two states.
    /// </summary>
    public Color OnlineColor => Online ? Colors.LightGreen : Colors.LightCoral;
    public string OnlineColorString => Online ? "מצב מקוון" : "מצב מנותק";
    private void FileSyncUpdate(string message)
    {
        SyncStatus = message;
    }

    // Update the existing account data
    public void UpdateAccount(AccountDTO updatedAccount)
    {
        // Example: with an account of Uid A loaded, a push for Uid B returns here, as does any
        // push before the first load.
        if (Account == null || Account.Uid != updatedAccount.Uid)
        {
            return; // Handle case where the account isn't loaded
        }

        // The merge mutates objects the UI is bound to, so it runs through the application
        // dispatcher rather than on the event's thread, on the account loaded now, and the change
        // notice follows it.
        var account = Account;
        // Account keeps the same reference through the merge, so its generated setter would raise
        // nothing; the explicit OnPropertyChanged inside the lambda is what tells bindings to
        // re-read it.
        Application.Current.Dispatcher.Dispatch(() =>
        {
            UpdateAccount(account, updatedAccount);
            OnPropertyChanged(nameof(Account));
        });
    }

    // Load the current account from the server
    public async Task<AccountDTO> LoadAccount()
    {
        // Replaces Account with a new object rather than merging into it. If the client call
        // throws, the exception propagates and Account is left as it was.
        Account = await _client.GetAccountAsync();
        return Account;

    }
    
    public async Task DeleteAccount()
    {
        // Account is cleared only after the delete completes, so a failed call leaves the account
        // loaded.
        await _client.DeleteAccountAsync();
        Account = null;
    }

    public async Task<AccountDTO> LoadAccount(string username, string password)
    {
        // Same wholesale replacement as the parameterless overload, but through the login call.
        Account = await _client.AccountLoginAsync(username,password);
        return Account;
    }
    
    /// <summary>
    /// Merges source into target in place. Example: target users {1,2} and source users {2,3}: user
    /// 2 is updated field by field, user 3 is appended as the source's own instance, user 1 is
    /// removed, giving {2,3}. Courses follow the same pattern by Id.
    /// </summary>
    public void UpdateAccount(AccountDTO target, AccountDTO source)
    {
        // Update basic properties
        target.Uid = source.Uid;
        target.Type = source.Type;
        target.Name = source.Name;
        
        foreach (var sourceUser in source.Users)
        {
            // Linear search per source item, so the merge costs users times users.
            var targetUser = target.Users.FirstOrDefault(u => u.Uid == sourceUser.Uid);
            if (targetUser != null)
            {
                // Update existing users
                UpdateUser(targetUser, sourceUser);
            }
            else
            {
                // Add new users
                target.Users.Add(sourceUser);
            }
        }
        // Remove users not in source
        var usersToRemove = target.Users.Where(tu => source.Users.All(su => su.Uid != tu.Uid)).ToList();
        // The removal set was materialised with ToList first, so the collection is not changed
        // while being enumerated.
        foreach (var userToRemove in usersToRemove)
        {
            target.Users.Remove(userToRemove);
        }
        // Users reads through Account.Users, so this notice makes bindings on Users re-read after
        // the merge.
        OnPropertyChanged("Users");
        
        foreach (var sourceCourse in source.Courses)
        {
            // When target.Courses is null, updates and additions are skipped silently, and the
            // removal list below falls back to empty.
            var targetCourse = target.Courses?.FirstOrDefault(c => c.Id == sourceCourse.Id);
            if (targetCourse != null)
            {
                // Update existing courses
                UpdateCourse(targetCourse, sourceCourse);
            }
            else
            {
                // Add new courses
                target.Courses?.Add(sourceCourse);
            }
        }

        // Remove courses not in source
        var coursesToRemove = target.Courses?.Where(tc => source.Courses.All(sc => sc.Id != tc.Id)).ToList() ?? [];
        // The list is non-empty only when target.Courses is non-null, so Remove is reached only
        // then.
        foreach (var courseToRemove in coursesToRemove)
        {
            target.Courses.Remove(courseToRemove);
        }
        
        OnPropertyChanged("Courses");
    }

    /// <summary>
    /// Copies the user's fields, then merges the user's own course list by Id with the same update,
    /// add and remove steps as the account's course list, independently of it.
    /// </summary>
    public void UpdateUser(UserDTO target, UserDTO source)
    {
        target.Uid = source.Uid;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.IsMale = source.IsMale;
        target.Email = source.Email;
        target.Mobile = source.Mobile;
        target.Type = source.Type;
        // Handle the nested Courses collection within User
        foreach (var sourceCourse in source.Courses)
        {
            var targetCourse = target.Courses.FirstOrDefault(c => c.Id == sourceCourse.Id);
            if (targetCourse != null)
            {
                UpdateCourse(targetCourse, sourceCourse);
            }
            else
            {
                target.Courses.Add(sourceCourse);
            }
        }

        // Removal runs after the add and update pass, so newly appended source courses are never
        // removed: their Ids are in the source.
        var coursesToRemove = target.Courses.Where(tc => source.Courses.All(sc => sc.Id != tc.Id)).ToList();
        foreach (var courseToRemove in coursesToRemove)
        {
            target.Courses.Remove(courseToRemove);
        }
    }
    /// <summary>
    /// Copies course fields, including Tags by reference, then merges chapters by Id through
    /// UpdateChapter.
    /// </summary>
    public void UpdateCourse(CourseDTO target, CourseDTO source)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.Description = source.Description;
        target.Expires = source.Expires;
        target.Gender = source.Gender;
        target.CreatorName = source.CreatorName;
        target.LastUpdate = source.LastUpdate;
        target.Background = source.Background;
        target.ViewMin = source.ViewMin;
        target.ViewMax = source.ViewMax;
        target.Hero = source.Hero;
        target.Intro = source.Intro;
        target.Tags = source.Tags;

        // Handle the nested Chapters collection within Course
        foreach (var sourceChapter in source.Chapters)
        {
            var targetChapter = target.Chapters.FirstOrDefault(c => c.Id == sourceChapter.Id);
            if (targetChapter != null)
            {
                UpdateChapter(targetChapter, sourceChapter);
            }
            else
            {
                target.Chapters.Add(sourceChapter);
            }
        }

        var chaptersToRemove = target.Chapters.Where(tc => source.Chapters.All(sc => sc.Id != tc.Id)).ToList();
        foreach (var chapterToRemove in chaptersToRemove)
        {
            target.Chapters.Remove(chapterToRemove);
        }
    }
    
    /// <summary>
    /// Copies the chapter's fields, then merges its units by Id through UpdateUnit, using the same
    /// add, update and remove order.
    /// </summary>
    public void UpdateChapter(ChapterDTO target, ChapterDTO source)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.CourseId = source.CourseId;

        // Handle the nested Units collection within Chapter
        foreach (var sourceUnit in source.Units)
        {
            var targetUnit = target.Units.FirstOrDefault(u => u.Id == sourceUnit.Id);
            if (targetUnit != null)
            {
                UpdateUnit(targetUnit, sourceUnit);
            }
            else
            {
                target.Units.Add(sourceUnit);
            }
        }
        
        //remove units
        var unitsToRemove = target.Units.Where(tu => source.Units.All(su => su.Id != tu.Id)).ToList();
        foreach (var unitToRemove in unitsToRemove)
        {
            target.Units.Remove(unitToRemove);
        }
    }

    /// <summary>
    /// Copies unit fields and merges attachments by Id. Article and Video are then each handled one
    /// of three ways: a null source clears the target's value, a missing target value gets a fresh
    /// DTO that is then filled, and otherwise the existing instance is updated in place.
    /// </summary>
    public void UpdateUnit(UnitDTO target, UnitDTO source)
    {
        target.Id = source.Id;
        target.TypeId = source.TypeId;
        target.RefId = source.RefId;
        target.Title = source.Title;
        target.Author = source.Author;
        target.Summary = source.Summary;
        target.Text = source.Text;
        target.Synced = source.Synced;
        target.ChapterId = source.ChapterId;


        // Handle the nested Attachments collection within Unit
        foreach (var sourceAttachment in source.Attachments)
        {
            var targetAttachment = target.Attachments.FirstOrDefault(a => a.Id == sourceAttachment.Id);
            if (targetAttachment != null)
            {
                UpdateAttachment(targetAttachment, sourceAttachment);
            }
            else
            {
                target.Attachments.Add(sourceAttachment);
            }
        }
        
        var attachmentsToRemove = target.Attachments.Where(ta => source.Attachments.All(sa => sa.Id != ta.Id)).ToList();
        foreach (var attachmentToRemove in attachmentsToRemove)
        {
            target.Attachments.Remove(attachmentToRemove);
        }
        
          // Update Article if provided
          if (source.Article != null)
          {
              if (target.Article == null)
              {
                  // A new empty DTO is filled field by field rather than taking the source's
                  // instance, unlike added list items.
                  target.Article = new ArticleDTO();
              }
              UpdateArticle(target.Article, source.Article);
          }
          else
          {
              target.Article = null;
          }

          // Update Video if provided
          if (source.Video != null)
          {
              if (target.Video == null)
              {
                  target.Video = new VideoDTO();
              }
              UpdateVideo(target.Video, source.Video);
          }
          else
          {
              target.Video = null;
          }
  
    }
    /// <summary>
    /// Copies the four article fields; it has no nested collections.
    /// </summary>
    private void UpdateArticle(ArticleDTO target, ArticleDTO source)
    {
      target.Id = source.Id;
      target.Uid = source.Uid;
      target.Path = source.Path;
      target.UnitId = source.UnitId;
    }
    
    /// <summary>
    /// Flat copy; attachments are leaves of the merge tree.
    /// </summary>
    public void UpdateAttachment(AttachmentDTO target, AttachmentDTO source)
    {
        target.Id = source.Id;
        target.Title = source.Title;
        target.Text = source.Text;
        target.FileName = source.FileName;
        target.Url = source.Url;
        target.UnitId = source.UnitId;
    }

    /// <summary>
    /// Flat copy of the video's fields onto the existing or newly created target.
    /// </summary>
    public void UpdateVideo(VideoDTO target, VideoDTO source)
    {
        target.Uid = source.Uid;
        target.Asset = source.Asset;
        target.Duration = source.Duration;
        target.Picture = source.Picture;
        target.Md5 = source.Md5;
        target.Sync = source.Sync;
        target.UnitId = source.UnitId;
    }
}
