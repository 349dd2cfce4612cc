// Stand-in for XNA Game Studio 3.1: the content pipeline's readers behind ContentManager.Load (headless; written from
// the game's calls). The game's art is missing, so each asset is a small XML placeholder:
//
//   Data (any requested type outside Microsoft.Xna.Framework.Graphics): read by XmlSerializer of that type. An element
//     may be a class derived from the declared one (xsi:type="ClassName"). Not read: members marked
//     [ContentSerializerIgnore], and members XmlSerializer cannot create (interfaces, dictionaries, delegates, classes
//     without a parameterless constructor), which XNA's content could only hold as null.
//   <Texture2D Width="w" Height="h"/>          blank texels, default 1 x 1, one level.
//   <TextureCube Size="n"/>                    default 1.
//   <SpriteFont LineSpacing="n" CharacterWidth="w"/>
//                                              MeasureString = longest line x w by lines x LineSpacing.
//   <Effect>                                   the effect's interface without shader code; the first technique is
//     <Technique Name="" Passes="n"/> ...      current; an unknown technique or parameter name gives null.
//     <Parameter Name=""/> ...
//   </Effect>
//   <Model>
//     <Bone Name="" Parent="-1" Translation="x y z"/> ...
//                                              parents before children; transform identity or the translation.
//                                              Without Bone elements the model has one root bone.
//     <Mesh Name="" Bone="i" Min="x y z" Max="x y z" Stride="56"/> ...
//                                              one part: a box of 8 vertices and 12 triangles (36 16-bit indices),
//                                              the position at the start of each vertex of Stride bytes (default 56),
//                                              other bytes zero; BoundingSphere around the box; a BasicEffect.
//     <SkinningData Bones="n">                 optional, becomes Model.Tag: n bind poses, bone i's parent i - 1,
//       <Bone Index="i" Axis="x y z" Degrees="d"/> ...
//                                              bone i's bind pose turned about the axis, the others identity;
//       <Clip Name="" Seconds="s"/> ...        each clip with keyframes at the bind pose for every bone at 0 and at s.
//     </SkinningData>
//   </Model>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>Reads the XML placeholders described at the top of this file.</summary>
    internal static class PlaceholderReader
    {
        private static readonly XNamespace s_Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly Dictionary<string, XmlSerializer> s_Serializers = new Dictionary<string, XmlSerializer>();

        // The box's 12 triangles over corners numbered x + 2y + 4z (0 = Min, 1 = Max on that axis).
        private static readonly short[] s_BoxIndices =
        {
            0, 2, 6, 0, 6, 4,  1, 5, 7, 1, 7, 3,  0, 4, 5, 0, 5, 1,
            2, 3, 7, 2, 7, 6,  0, 1, 3, 0, 3, 2,  4, 6, 7, 4, 7, 5
        };

        /// <summary>Reads the file as the requested type; graphics assets are made on the device given.</summary>
        public static object Read(string path, Type type, Func<GraphicsDevice> device)
        {
            XDocument document = XDocument.Load(path);
            if (type.Namespace != typeof(Model).Namespace)
            {
                using (XmlReader reader = document.CreateReader())
                {
                    return GetSerializer(type, document).Deserialize(reader);
                }
            }
            XElement root = document.Root;
            switch (root.Name.LocalName)
            {
                case "Texture2D":
                    return new Texture2D(device(), Int(root, "Width", 1), Int(root, "Height", 1), 1, TextureUsage.None, SurfaceFormat.Color);
                case "TextureCube":
                    return new TextureCube(device(), Int(root, "Size", 1), 1, TextureUsage.None, SurfaceFormat.Color);
                case "SpriteFont":
                    return new SpriteFont(Int(root, "LineSpacing", null), Int(root, "CharacterWidth", null));
                case "Effect":
                    return ReadEffect(root);
                case "Model":
                    return ReadModel(root, device());
                default:
                    throw new ContentLoadException("Unknown placeholder <" + root.Name.LocalName + ">.");
            }
        }

        private static Effect ReadEffect(XElement root)
        {
            List<EffectTechnique> techniques = new List<EffectTechnique>();
            foreach (XElement e in root.Elements("Technique"))
            {
                techniques.Add(new EffectTechnique(Str(e, "Name"), Int(e, "Passes", 1)));
            }
            List<EffectParameter> parameters = new List<EffectParameter>();
            foreach (XElement e in root.Elements("Parameter"))
            {
                parameters.Add(new EffectParameter(Str(e, "Name")));
            }
            return new Effect(techniques, parameters);
        }

        private static Model ReadModel(XElement root, GraphicsDevice device)
        {
            List<ModelBone> bones = new List<ModelBone>();
            foreach (XElement e in root.Elements("Bone"))
            {
                int parent = Int(e, "Parent", -1);
                if (parent >= bones.Count)
                {
                    throw new ContentLoadException("A bone's parent must come before it.");
                }
                XAttribute translation = e.Attribute("Translation");
                Matrix transform = translation == null ? Matrix.Identity : Matrix.CreateTranslation(Vec(translation.Value));
                bones.Add(new ModelBone(Str(e, "Name"), bones.Count, parent < 0 ? null : bones[parent], transform));
            }
            if (bones.Count == 0)
            {
                bones.Add(new ModelBone("Root", 0, null, Matrix.Identity));
            }
            List<ModelMesh> meshes = new List<ModelMesh>();
            foreach (XElement e in root.Elements("Mesh"))
            {
                meshes.Add(ReadMesh(e, bones, device));
            }
            Model model = new Model(bones, meshes);
            XElement skinning = root.Element("SkinningData");
            if (skinning != null)
            {
                model.Tag = ReadSkinningData(skinning);
            }
            return model;
        }

        private static ModelMesh ReadMesh(XElement e, List<ModelBone> bones, GraphicsDevice device)
        {
            Vector3 min = Vec(Str(e, "Min"));
            Vector3 max = Vec(Str(e, "Max"));
            int stride = Int(e, "Stride", 56);
            Vector3[] corner = new Vector3[1];
            byte[] vertices = new byte[8 * stride];
            for (int i = 0; i < 8; i++)
            {
                corner[0] = new Vector3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
                GraphicsData.Write(vertices, i * stride, corner, 0, 1);
            }
            VertexBuffer vertexBuffer = new VertexBuffer(device, vertices.Length, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            IndexBuffer indexBuffer = new IndexBuffer(device, s_BoxIndices.Length * 2, BufferUsage.None, IndexElementSize.SixteenBits);
            indexBuffer.SetData(s_BoxIndices);
            VertexDeclaration declaration = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0)
            });
            ModelMeshPart part = new ModelMeshPart(0, 8, 0, 12, stride, declaration, new BasicEffect(device, null));
            BoundingSphere sphere = new BoundingSphere((min + max) * 0.5f, (max - min).Length() * 0.5f);
            return new ModelMesh(Str(e, "Name"), bones[Int(e, "Bone", 0)], sphere, vertexBuffer, indexBuffer, new[] { part });
        }

        private static SkinningData ReadSkinningData(XElement e)
        {
            int boneCount = Int(e, "Bones", null);
            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> hierarchy = new List<int>();
            Matrix[] local = new Matrix[boneCount];
            for (int i = 0; i < boneCount; i++)
            {
                local[i] = Matrix.Identity;
            }
            // A turned bone stands for art whose rest pose is not the identity (the weapons' camera bone).
            foreach (XElement b in e.Elements("Bone"))
            {
                local[Int(b, "Index", null)] = Matrix.CreateFromAxisAngle(Vector3.Normalize(Vec(Str(b, "Axis"))),
                    MathHelper.ToRadians(float.Parse(Str(b, "Degrees"), CultureInfo.InvariantCulture)));
            }
            Matrix absolute = Matrix.Identity;
            for (int i = 0; i < boneCount; i++)
            {
                absolute = local[i] * absolute;
                bindPose.Add(local[i]);
                inverseBindPose.Add(Matrix.Invert(absolute));
                hierarchy.Add(i - 1);
            }
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            foreach (XElement c in e.Elements("Clip"))
            {
                TimeSpan duration = TimeSpan.FromSeconds(double.Parse(Str(c, "Seconds"), CultureInfo.InvariantCulture));
                List<Keyframe> keyframes = new List<Keyframe>();
                foreach (TimeSpan time in new[] { TimeSpan.Zero, duration })
                {
                    for (int i = 0; i < boneCount; i++)
                    {
                        keyframes.Add(new Keyframe(i, time, local[i]));
                    }
                }
                clips.Add(Str(c, "Name"), new AnimationClip(duration, keyframes));
            }
            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy);
        }

        // One serializer per type and set of derived classes named by xsi:type in the file.
        private static XmlSerializer GetSerializer(Type type, XDocument document)
        {
            SortedSet<string> derivedNames = new SortedSet<string>();
            foreach (XElement e in document.Descendants())
            {
                XAttribute xsiType = e.Attribute(s_Xsi + "type");
                if (xsiType != null)
                {
                    derivedNames.Add(xsiType.Value.Substring(xsiType.Value.IndexOf(':') + 1));
                }
            }
            string key = type.AssemblyQualifiedName + "|" + string.Join(",", derivedNames);
            lock (s_Serializers)
            {
                XmlSerializer serializer;
                if (!s_Serializers.TryGetValue(key, out serializer))
                {
                    XmlAttributeOverrides overrides = new XmlAttributeOverrides();
                    List<Type> extraTypes = new List<Type>();
                    Walk(type, derivedNames, new HashSet<Type>(), overrides, extraTypes);
                    serializer = new XmlSerializer(type, overrides, extraTypes.ToArray(), null, null);
                    s_Serializers.Add(key, serializer);
                }
                return serializer;
            }
        }

        // Visits the type graph XmlSerializer will see, marking the members it must not read.
        private static void Walk(Type type, ICollection<string> derivedNames, HashSet<Type> seen, XmlAttributeOverrides overrides,
            List<Type> extraTypes)
        {
            if (type.IsArray)
            {
                Walk(type.GetElementType(), derivedNames, seen, overrides, extraTypes);
                return;
            }
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    Walk(argument, derivedNames, seen, overrides, extraTypes);
                }
            }
            string space = type.Namespace ?? "";
            if (type.IsPrimitive || type.IsEnum || space == "System" || space.StartsWith("System.") || !seen.Add(type))
            {
                return;
            }
            if (type.BaseType != null)
            {
                Walk(type.BaseType, derivedNames, seen, overrides, extraTypes);
            }
            if (derivedNames.Count > 0)
            {
                foreach (Type derived in type.Assembly.GetTypes())
                {
                    if (derived != type && derivedNames.Contains(derived.Name) && derived.IsVisible && type.IsAssignableFrom(derived))
                    {
                        extraTypes.Add(derived);
                        Walk(derived, derivedNames, seen, overrides, extraTypes);
                    }
                }
            }
            foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                FieldInfo field = member as FieldInfo;
                PropertyInfo property = member as PropertyInfo;
                Type memberType = field != null ? field.FieldType
                    : property != null && property.GetIndexParameters().Length == 0 ? property.PropertyType : null;
                if (memberType == null)
                {
                    continue;
                }
                if (member.IsDefined(typeof(ContentSerializerIgnoreAttribute), false) || !Creatable(memberType))
                {
                    overrides.Add(type, member.Name, new XmlAttributes { XmlIgnore = true });
                }
                else
                {
                    Walk(memberType, derivedNames, seen, overrides, extraTypes);
                }
            }
        }

        // Whether XmlSerializer can make a value of this type.
        private static bool Creatable(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && Creatable(type.GetElementType());
            }
            if (!type.IsVisible || type.IsInterface || typeof(Delegate).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type))
            {
                return false;
            }
            foreach (Type argument in type.GetGenericArguments())
            {
                if (!Creatable(argument))
                {
                    return false;
                }
            }
            return type.IsValueType || type.IsAbstract || type == typeof(string) || type.GetConstructor(Type.EmptyTypes) != null;
        }

        private static string Str(XElement e, string name)
        {
            XAttribute attribute = e.Attribute(name);
            if (attribute == null)
            {
                throw new ContentLoadException("<" + e.Name.LocalName + "> lacks " + name + ".");
            }
            return attribute.Value;
        }

        private static int Int(XElement e, string name, int? defaultValue)
        {
            if (defaultValue != null && e.Attribute(name) == null)
            {
                return defaultValue.Value;
            }
            return int.Parse(Str(e, name), CultureInfo.InvariantCulture);
        }

        private static Vector3 Vec(string text)
        {
            string[] parts = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture),
                float.Parse(parts[2], CultureInfo.InvariantCulture));
        }
    }
}
