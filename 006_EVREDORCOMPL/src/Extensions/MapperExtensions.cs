using AutoMapper;

namespace EVREDOR.COM.Extensions
{
    public static class MapperExtensions
    {
        /// <summary>
        /// Destination members with no source member are left as they are instead of failing validation.
        /// </summary>
        public static void IgnoreUnmapped(this IMapperConfigurationExpression expression)
        {
            expression.ForAllMaps((map, expr) =>
            {
                foreach (string name in map.GetUnmappedPropertyNames())
                    expr.ForMember(name, opt => opt.Ignore());
            });
        }
    }
}
