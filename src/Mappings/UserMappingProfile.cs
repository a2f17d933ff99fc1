using AutoMapper;
using ReportingApp.Application.DTOs.Request;
using ReportingApp.Domain.Entities;

namespace ReportingApp.Application.Mappings;

public class UserMappingProfile : Profile
{
    public UserMappingProfile()
    {
        CreateMap<CreateUserRequest, User>();

        // An update carries only what changes: a null field leaves the user's value as it is.
        CreateMap<UpdateUserRequest, User>()
            .ForAllMembers(options => options.Condition((source, destination, member) => member != null));
    }
}
