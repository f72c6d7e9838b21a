using System.Reflection;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace SOLRITRA.Web
{
    /// <summary>
    /// The descriptor of Protos/enums.proto. The enums in src/*Model.cs are protoc output without
    /// their reflection part, so it is built here at run time from those enum types: one enum per
    /// type, its values named by OriginalName.
    /// </summary>
    public static class EnumsReflection
    {
        public static FileDescriptor Descriptor { get; } = Build();

        private static FileDescriptor Build()
        {
            Type[] enumTypes = typeof(EnumsReflection).Assembly.GetTypes()
                .Where(t => t.IsEnum && !t.IsNested && t.Namespace == "SOLRITRA.Web")
                .OrderBy(t => t.Name, StringComparer.Ordinal).ToArray();
            var file = new FileDescriptorProto { Name = "enums.proto", Package = "solritra", Syntax = "proto3" };
            foreach (Type enumType in enumTypes)
            {
                var enumProto = new EnumDescriptorProto { Name = enumType.Name };
                foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    enumProto.Value.Add(new EnumValueDescriptorProto
                    {
                        Name = field.GetCustomAttribute<OriginalNameAttribute>()!.Name,
                        Number = (int)field.GetValue(null)!
                    });
                }
                file.EnumType.Add(enumProto);
            }
            return FileDescriptor.FromGeneratedCode(file.ToByteArray(), Array.Empty<FileDescriptor>(),
                new GeneratedClrTypeInfo(enumTypes, null, null));
        }
    }
}
