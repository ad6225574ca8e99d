/*
 * Defines one-way AutoMapper maps from the cloud client's course models to the local course
 * entities, matching members by name.
 */
using AutoMapper;
using Milavo.Offline.Services.CloudClient.Models;
using Milavo.Offline.Services.Common.Entities;

namespace Milavo.Offline.Services.Background;

public class MapperProfile : Profile
{
    public MapperProfile()
    {
        // Course is built from the whole CoursesResponse type, not from a separate course model.
        CreateMap<CoursesResponse, Common.Entities.Course>();
        CreateMap<CloudClient.Models.Unit, Common.Entities.Unit>();
        CreateMap<CloudClient.Models.Chapter, Common.Entities.Chapter>();
        CreateMap<CloudClient.Models.Video, Common.Entities.Video>();
        CreateMap<CloudClient.Models.Attachment, Common.Entities.Attachment>();
    }
}
