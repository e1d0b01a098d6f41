/*
 * Describes vertex layouts through attributes on the public fields of a struct and turns them into
 * declarations. GetVertexDeclarationsCount sums the attributes so the caller can size an array.
 * GetVertexDeclarations then sorts the attributes by offset and validates them. It passes each one
 * with its field type to a creator supplied by the caller and stores the results in ascending
 * offset order.
 */
using System;
using System.Linq;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Place this attribute on any vertex field to mark it as vertex element
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple= true)]
    public class VertexFieldAttribute : Attribute
    {
        /// <summary>
        /// Position of the element within the vertex; the constructor rejects negative values, and
        /// within one vertex type the offsets must strictly increase.
        /// </summary>
        public int Offset { get; set; }
        public VertexFieldUsage Usage { get; set; }
        public int UsageIndex { get; set; }
        public VertexFieldFormat Format { get; set; }

        public VertexFieldAttribute(int offset = 0)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            this.Offset = offset;
        }

        /// <summary>
        /// Calculates how many vertex declarations are represented by fields of this structure.
        /// </summary>
        /// <param name="tVertex">Type of the vertex (struct with public fields defining vertex elements)</param>
        /// <returns>Number of VertexFieldAttribute instances</returns>
        public static int GetVertexDeclarationsCount(Type tVertex)
        {
            if (!tVertex.IsValueType)
            {
                throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.Str_0_ShouldBeValueType, tVertex.Name));
            }
            if (tVertex.IsEnum)
            {
                throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.Str_0_ShouldNotBeEmumeration, tVertex.Name));
            }

            // Counts attributes rather than fields, since a field may carry several; a field
            // without any adds zero.
            return tVertex.GetFields().
                Select(@field => new { field = @field, attribs = @field.GetCustomAttributes(typeof(VertexFieldAttribute), false).OfType<VertexFieldAttribute>() }).
                Select(fAa => new { field = fAa.field, attribs = fAa.attribs }).
                Sum(fAa => fAa.attribs.Count());
        }
        
        /// <summary>
        /// Collects all vertex declarations constructed by creator function.
        /// </summary>
        /// <typeparam name="TVertexDeclaration">Type of the vertex declaration</typeparam>
        /// <param name="tVertex">Type of the vertex</param>
        /// <param name="declarations">array of vertex declarations to fill</param>
        /// <param name="offset">offset in the array</param>
        /// <param name="creator">Function to construct the declaration from the VertexFieldAttribute element and its field field type</param>
        public static void GetVertexDeclarations<TVertexDeclaration>(Type tVertex, TVertexDeclaration[] declarations, int offset, Func<VertexFieldAttribute, Type, TVertexDeclaration> creator)
        {
            if (!tVertex.IsValueType)
            {
                throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.Str_0_ShouldBeValueType, tVertex.Name));
            }
            if (tVertex.IsEnum)
            {
                throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.Str_0_ShouldNotBeEmumeration, tVertex.Name));
            }

            // Attributes are sorted by offset within each field, then fields by their first
            // offset. A field with no attribute sorts as -1, so it comes first and reaches the
            // check below at once.
            var fieldToAttribs = tVertex.GetFields().
                Select(@field => new { field = @field, attribs = @field.GetCustomAttributes(typeof(VertexFieldAttribute), false).OfType<VertexFieldAttribute>().OrderBy(a => a.Offset).ToArray() }).
                OrderBy(fAa => fAa.attribs.FirstOrDefault() == null ? -1 : fAa.attribs.FirstOrDefault().Offset).
                Select(fAa => new { field = fAa.field, attribs = fAa.attribs.ToArray() }).
                ToArray();
			
			if(!fieldToAttribs.Any())
				throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.Str_0_HasNoPublicFields, tVertex.Name));
			
			// Offsets must strictly increase across the whole sorted sequence. Example: a field
			// with offsets 0 and 20 followed by a field with offset 10 gives 0, 20, 10 and throws
			// on 10.
			int lastOffset = -1;
			// Results are written into declarations from the given offset onward, so the array
			// must hold offset plus GetVertexDeclarationsCount entries. Checks run while writing,
			// so a throw can leave the array partly filled, and the advanced index is not returned
			// to the caller.
			for (int iField = 0; iField < fieldToAttribs.Length; ++iField)
			{
				var fAa = fieldToAttribs[iField];
				var field = fAa.field;
				var attribs = fAa.attribs;
				if (attribs.Length == 0)
                {
                    throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.StrFailedToGetVertexFieldAttributeFor_0_FieldOf_1_, field.Name, tVertex.Name));
                }
				
				for (int iAttrib = 0; iAttrib < attribs.Length; ++iAttrib)
				{
					var attrib = attribs[iAttrib];
                    if (attrib.UsageIndex < 0)
                    {
                        throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.StrNegativeUsageIndexFor_0_FieldOf_1_, field.Name, tVertex.Name));
                    }
					if (lastOffset >= attrib.Offset)
                    {
                        throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.StrOffsetFor_0_FieldOf_1_NotBiggerThanPreviousOne_2_, field.Name, tVertex.Name, lastOffset));
                    }
					lastOffset = attrib.Offset;
					
					// check field attribs for uniqueness (one per usage)
					for (int iOtherAttribs = 0; iOtherAttribs <= iField; ++iOtherAttribs)
					{
                        var fieldA0 = fieldToAttribs[iOtherAttribs];
						var attribs0 = fieldA0.attribs;
						for (int iAttrib0 = 0; iAttrib0 < attribs0.Length; ++iAttrib0)
                        {
							var attrib0 = fieldA0.attribs[iAttrib0];
							// Stops at the current attribute, so it is compared only with those
							// visited before it: all attributes of earlier fields and the earlier
							// ones of its own field.
							if(iOtherAttribs == iField && iAttrib0 >= iAttrib)
								break;

							if (attrib.UsageIndex == attrib0.UsageIndex && attrib.Usage == attrib0.Usage)
                            {
                                throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.StrUsageAndIndexFor_0_FieldOf_1_IsTheSameAsFor_2_, field.Name, tVertex.Name, fieldA0.field.Name));
                            }
							else if (attrib.Offset == attrib0.Offset)
                            {
                                throw new ArgumentException(string.Format(Jalvador.Lib3D.Properties.Localizable.StrOffsetFor_0_FieldOf_1_IsTheSameAsFor_2_, field.Name, tVertex.Name, fieldA0.field.Name));
                            }
						}
					}
					
					// create vertex declaration or buffers or whatever from attribute
                    declarations[offset++] = creator(attrib, fAa.field.FieldType);
				}
			}
		}
    }
}
