/*
 * Lets a vertex struct describe its layout by placing one or more attributes on each field, each
 * giving a byte offset, a usage with an index, and a format. GetVertexDeclarationsCount returns
 * the number of entries that a successful GetVertexDeclarations call writes, so callers can size
 * the array. GetVertexDeclarations checks the layout and converts each attribute, in offset order,
 * through a caller-supplied creator.
 */
using System;
using System.Linq;
using System.Reflection;
using Jalvador.Lib3D.Properties;
using Math = System.Math;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Позволяет декларировать порядок и назначение полей структуры вершины.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class VertexFieldAttribute : Attribute
	{
		/// <summary>
		/// Конструктор класса для невыровненного (без заполнителей) типа. 
		/// </summary>
		/// <param name="offset">The offset.</param>
		/// <exception cref="System.ArgumentOutOfRangeException"></exception>
		public VertexFieldAttribute(int offset = 0)
		{
			if (0 > offset) throw new ArgumentOutOfRangeException("offset");
			Offset = offset;
		}

		/// <summary>
		/// Смещение поля в байтах относительно начала структуры.
		/// </summary>
		public int Offset { get; set; }

		/// <summary>
		/// Способ использования поля
		/// </summary>
		public VertexFieldUsage Usage { get; set; }

		/// <summary>
		/// Дополнительный целочисленный параметр для конкретного типа использования поля
		/// </summary>
		public int UsageIndex { get; set; }

		/// <summary>
		/// Формат поля.
		/// </summary>
		public VertexFieldFormat Format { get; set; }

		/// <exception cref="ArgumentException">
		/// <paramref name="tVertex" /> is not a value type or is an enumeration.
		/// </exception>
		public static int GetVertexDeclarationsCount(Type tVertex)
		{
			if (!tVertex.IsValueType)
				throw new ArgumentException(string.Format("{0} should be value type", tVertex.Name));
			if (tVertex.IsEnum)
				throw new ArgumentException(string.Format("{0} should not be emumeration", tVertex.Name));
			
			// Counts the attributes on every public field; a field with none adds zero, and no
			// layout checks are made here.
			var attributes = (from @field in tVertex.GetFields() 
							  select new { field, attribs = @field.GetCustomAttributes(typeof(VertexFieldAttribute), false).OfType<VertexFieldAttribute>() } into a
							  select new { a.field, a.attribs });
			return attributes.Sum(fAa => fAa.attribs.Count());
		}

		/// <exception cref="ArgumentException">
		/// <paramref name="tVertex" /> is not a value type, is an enumeration or has an invalid field layout.
		/// </exception>
		public static void GetVertexDeclarations<TVertexDeclaration>(Type tVertex, TVertexDeclaration[] declarations, int offset, Func<VertexFieldAttribute, Type, TVertexDeclaration> creator)
		{
			if (!tVertex.IsValueType)
				throw new ArgumentException(string.Format(Localizable.Str_0_ShouldBeValueType, tVertex.Name));
			if (tVertex.IsEnum)
				throw new ArgumentException(string.Format(Localizable.Str_0_ShouldNotBeEmumeration, tVertex.Name));
			// Sorts each field's attributes by Offset, then sorts the fields by their smallest
			// offset; a field without attributes sorts as -1, so it comes before the others and is
			// rejected by the empty check below.
			var attributes = (from @field in tVertex.GetFields() 
							  select new { field, attribs = @field.GetCustomAttributes(typeof(VertexFieldAttribute), false).OfType<VertexFieldAttribute>().OrderBy(a => a.Offset).ToArray() }
								  into a
								  orderby a.attribs.FirstOrDefault() == null ? -1 : a.attribs.First().Offset
								  select new { a.field, a.attribs }).ToArray();
			if (!attributes.Any())
				throw new ArgumentException(string.Format(Localizable.Str_0_HasNoPublicFields, tVertex.Name));
			// Offsets must rise strictly across the whole sorted sequence, and starting at -1
			// allows the first to be 0. Field ranges therefore cannot interleave: field A at 0 and
			// 12 with field B at 4 gives the order 0, 12, 4, and 4 fails.
			var iOffset = -1;
			for (var i = 0; i < attributes.Length; ++i)
			{
				var fieldA = attributes[i];
				var field = fieldA.field;
				var fieldAttributes = fieldA.attribs;
				if (fieldAttributes.Length == 0)
					throw new ArgumentException(string.Format(Localizable.StrFailedToGetVertexFieldAttributeFor_0_FieldOf_1_, field.Name, tVertex.Name));
				for (var jA = 0; jA < fieldAttributes.Length; ++jA)
				{
					var fieldAttribute = fieldAttributes[jA];
					if (fieldAttribute.UsageIndex < 0)
						throw new ArgumentException(string.Format(Localizable.StrNegativeUsageIndexFor_0_FieldOf_1_, field.Name, tVertex.Name));
					if (iOffset >= fieldAttribute.Offset)
						throw new ArgumentException(
							string.Format(Localizable.StrOffsetFor_0_FieldOf_1_NotBiggerThanPreviousOne_2_, field.Name, tVertex.Name, iOffset));
					iOffset = fieldAttribute.Offset;
					// Compares the current attribute with every earlier one: all attributes of
					// earlier fields, and those before jA in the same field. A repeated Usage with
					// the same UsageIndex, or a repeated Offset, is rejected.
					for (var k = 0; k <= i; ++k)
					{
						var f = attributes[k];
						var fAttributes = f.attribs;
						for (var l = 0; l < fAttributes.Length; ++l)
						{
							var fA = f.attribs[l];
							if(k == i && l >= jA) break;
							if (fieldAttribute.UsageIndex == fA.UsageIndex && fieldAttribute.Usage == fA.Usage)
								throw new ArgumentException(string.Format(
									Localizable.StrUsageAndIndexFor_0_FieldOf_1_IsTheSameAsFor_2_, field.Name, tVertex.Name, f.field.Name));
							if (fieldAttribute.Offset == fA.Offset)
								throw new ArgumentException(string.Format(
									Localizable.StrOffsetFor_0_FieldOf_1_IsTheSameAsFor_2_, field.Name, tVertex.Name, f.field.Name));
						}
					}
					// Writes one entry per attribute, consecutively from the caller's starting
					// offset; the creator receives the attribute and the field's declared type,
					// and entries already written stay in place if a later check throws.
					declarations[offset++] = creator(fieldAttribute, fieldA.field.FieldType);
				}
			}
		}
	}
}
