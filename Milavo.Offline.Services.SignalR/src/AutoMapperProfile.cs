using System.Text.Json;
using AutoMapper;
using Milavo.Offline.Services.Common.Entities;
using Milavo.Offline.Shared.Communication.DTO;

namespace Milavo.Offline.Services.SignalR;

/// <summary>
/// Each map relies on AutoMapper's convention matching, so a DTO member that has no same-named
/// source member is left at its default unless a rule is added here.
/// </summary>
public class AutoMapperProfile : Profile
{
    public AutoMapperProfile()
    {
        CreateMap<User, UserDTO>();
        CreateMap<Course, CourseDTO>();
        CreateMap<Chapter, ChapterDTO>();
        CreateMap<Unit, UnitDTO>();
        CreateMap<Video, VideoDTO>();
        CreateMap<Article, ArticleDTO>();
        CreateMap<Attachment, AttachmentDTO>();
        CreateMap<Account, AccountDTO>();
        CreateMap<Game, GameDTO>();
        CreateMap<Exam, ExamDTO>();
        CreateMap<ExamSettings, ExamSettingsDTO>();
        // The entity keeps a question's answers as JSON items in the shape of ExamAnswerJsonDTO
        // (t, v, score), so Answers is built from AnswersJson.
        CreateMap<ExamQuestion, ExamQuestionDTO>()
            .ForMember(d => d.Answers, o => o.MapFrom((s, d) => JsonSerializer.Deserialize<List<ExamAnswerJsonDTO>>(s.AnswersJson)));
        CreateMap<ExamAnswerJsonDTO, ExamAnswerDTO>();
        CreateMap<CompletedUnit, CompletedUnitDTO>();
        CreateMap<TakenExam, TakenExamDTO>();
    }
}
