using AutoMapper;
using TrustNewUpdater.Model;
using TrustNewUpdater.ViewModel;

namespace TrustNewUpdater.ViewModel
{
    /// <summary>
    /// Maps by matching property names, so renaming a property on either side silently drops that
    /// value unless a member mapping is added here.
    /// </summary>
    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            CreateMap<OrgInfoVM, OrgInfo>();
        }
    }
}
