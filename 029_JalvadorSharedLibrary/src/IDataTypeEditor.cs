using System;
using System.Collections.Generic;
using System.Linq;

using XmlType = Jalvador.SharedLibrary.XSD.type_t;
using XmlBaseMember = Jalvador.SharedLibrary.XSD.baseMember_t;
using Jalvador.SharedLibrary.Global;


namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides the ability to edit data types from source code
    /// </summary>
    public interface IDataTypeEditor : IDisposable
    {
        /// <summary>
        /// Creates a data type of <paramref name="xmlType"/> specified
        /// </summary>
        /// <param name="name">Name of the data type</param>
        /// <param name="xmlType">Type of the data type</param>
        /// <param name="position">Position of the data type in the source code</param>
        /// <returns>Created data type</returns>
        DataType CreateType(string name, XmlType xmlType, int position);

        /// <summary>
        /// Creates a structure type <see cref="DataTypeStructure"/>
        /// </summary>
        /// <param name="name">Name of the structure type</param>
        /// <param name="position">Position of the structure type definition in the source code</param>
        /// <returns>Created structure type <see cref="DataTypeStructure"/></returns>
        DataTypeStructure CreateStructure(string name, int position = -1);

        /// <summary>
        /// Creates a union type <see cref="DataTypeUnion"/>
        /// </summary>
        /// <param name="name">Name of the union type</param>
        /// <param name="position">Position of the union type definition in the source code</param>
        /// <returns>Created union type <see cref="DataTypeUnion"/></returns>
        DataTypeUnion CreateUnion(string name, int position = -1);

        /// <summary>
        /// Creates a structure type <see cref="DataTypeStructure"/> from an existing structure
        /// </summary>
        /// <param name="name">Name of the structure type</param>
        /// <param name="xmlType">Existing data type (structure)</param>
        /// <returns>Created or already exists structure type <see cref="DataTypeStructure"/></returns>
        DataTypeStructure CreateStructure(string name, XmlType xmlType);

        /// <summary>
        /// Creates a union type <see cref="DataTypeUnion"/> from an existing union
        /// </summary>
        /// <param name="name">Name of the union type</param>
        /// <param name="xmlType">Existing data type (union)</param>
        /// <returns>Created or already exists union type <see cref="DataTypeUnion"/></returns>
        DataTypeUnion CreateUnion(string name, XmlType xmlType);

        /// <summary>
        /// Creates a enum type <see cref="DataTypeEnum"/>
        /// </summary>
        /// <param name="name">Name of the enum type</param>
        /// <param name="position">Position of the enum type definition in the source code</param>
        /// <returns>Created enum type <see cref="DataTypeEnum"/></returns>
        DataTypeEnum CreateEnum(string name, int position = -1);

        /// <summary>
        /// Creates a enum type <see cref="DataTypeEnum"/> from an existing enum
        /// </summary>
        /// <param name="name">Name of the structure type</param>
        /// <param name="xmlType">Existing data type (enum)</param>
        /// <returns>Created or already exists structure type <see cref="DataTypeEnum"/></returns>
        DataTypeEnum CreateEnum(string name, XmlType xmlType);

        /// <summary>
        /// Creates a bit field type <see cref="DataTypeBitField"/>
        /// </summary>
        /// <param name="name">Name of the bit field type</param>
        /// <param name="position">Position of the bit field type definition in the source code</param>
        /// <returns>Created bit field type <see cref="DataTypeBitField"/></returns>
        DataTypeBitField CreateBitField(string name, int position = -1);

        /// <summary>
        /// Creates a bit field type <see cref="DataTypeBitField"/> from an existing bit type
        /// </summary>
        /// <param name="name">Name of the bit type</param>
        /// <param name="xmlType">Existing data type (bit field)</param>
        /// <returns>Created or already exists union type <see cref="DataTypeBitField"/></returns>
        DataTypeBitField CreateBitField(string name, XmlType xmlType);

        /// <summary>
        /// Adds a new datatype to <see cref="GlobalDataManager"/>
        /// </summary>
        /// <param name="dataType">Data type <see cref="DataType"/> to be added</param>
        /// <returns>Added data type <see cref="DataType"/>. Shall return null on error</returns>
        /// <remarks>
        /// Method sets field <see cref="IGlobalItem.DeclaredFileName"/> to a proper full path name
        /// </remarks>
        DataType AddDataType(DataType dataType);

        /// <summary>
        /// Deletes a new datatype to <see cref="GlobalDataManager"/>
        /// </summary>
        /// <param name="dataType">Data type <see cref="DataType"/> to be removed</param>
        /// <param name="deleteDependsOn">
        /// If null then all referred members are returned in result. You are responsible for cleaning the data type.
        /// If true then the all referred members are removed also.
        /// If false then the all referred members are removed from the members collection
        /// </param>
        /// <returns>A dictionary of removed member of <paramref name="dataType"/>.</returns>
        /// <remarks>
        /// Method removes a corresponding member from a dataTypes collection with a guarantee that it is the
        /// right item by comparing <see cref="IGlobalItem.DeclaredFileName"/> field to its actual one
        /// </remarks>
        IDictionary<XmlType, List<XmlBaseMember>> DeleteDataType(DataType dataType, bool? deleteDependsOn);

        /// <summary>
        /// Finds a data type in dataTypes collection by otherDataType and replaces it with otherDataType. Since otherDataType
        /// with the same <see cref="IGlobalItem.DeclaredFileName"/> field does not exists in the collection creates a new data type and sets it with a proper name.
        /// </summary>
        /// <param name="name">Name of the data type to look for</param>
        /// <param name="type">Type of the data type to use for creating it</param>
        /// <returns>Replaced dataType. Shall return null on error</returns>
        DataType Replace(string name, XmlType type);

        /// <summary>
        /// Finds a data type in dataTypes collection
        /// </summary>
        /// <param name="name">Name of the member to look for</param>
        /// <returns>Found type or null</returns>
        DataType FindTypeByName(string name);

        /// <summary>
        /// Renames a new datatype with a new name in <see cref="GlobalDataManager"/>
        /// </summary>
        /// <param name="dataType">Data type <see cref="DataType"/> to be renamed</param>
        /// <param name="oldName"><see langword="null"/> if <paramref name="dataType"/> is correct; otherwise a data type name to be removed as the <paramref name="dataType"/> is already renamed</param>
        /// <param name="newName"><see langword="null"/> if <paramref name="dataType"/> is correct; otherwise a data type name to be added as the <paramref name="dataType"/> is already renamed</param>
        /// <returns><see langword="true"/>if the data type <paramref name="dataType"/> has been renamed; otherwise <see langword="false"/></returns>
        /// <remarks>
        /// <para>
        /// Method must find the corresponding member in a dataTypes collection and assign a new name to it.
        /// Method sets field <see cref="IGlobalItem.DeclaredFileName"/> to a proper full path name
        /// </para>
        /// <para>
        /// There are two cases. First, <paramref name="dataType"/>.Name is old and oldName and newName are null. In this case it finds the <paramref name="dataType"/> in the collection
        /// removes with the old name and adds with the new name. Second, <paramref name="dataType"/>.Name is already new, so oldName and newName are specified. In this case it finds the <paramref name="dataType"/>
        /// removes with the oldName and adds with the newName.
        /// </para>
        /// </remarks>
        bool RenameType(DataType dataType, string oldName = null, string newName = null);

        /// <summary>
        /// Adds a member to a data type.
        /// </summary>
        /// <param name="dataType">Data type to add member</param>
        /// <param name="memberName">Member name</param>
        /// <param name="position">Member position in the source file</param>
        /// <returns>Added member</returns>
        DataTypeMember AddMember(DataType dataType, string memberName, int position);

        /// <summary>
        /// Adds <paramref name="member"/> to <paramref name="dataType"/> at specified <paramref name="position"/>.
        /// </summary>
        /// <param name="dataType">Data type to add member to</param>
        /// <param name="member">Member to be added</param>
        /// <param name="position">Position in the source file</param>
        /// <returns>Whether the member has been added</returns>
        bool AddMember(DataType dataType, DataTypeMember member, int position);

        /// <summary>
        /// Removes a member to a data type.
        /// </summary>
        /// <param name="dataType">Data type to remove member</param>
        /// <param name="member">Member name to remove.</param>
        /// <returns><see langword="true"/>if the member has been removed; otherwise <see langword="false"/></returns>
        bool RemoveMember(DataType dataType, DataTypeMember member);

        /// <summary>
        /// Finds a member of the parent data type.
        /// </summary>
        /// <param name="parent">Parent data type</param>
        /// <param name="memberName">Member name to look for</param>
        /// <returns>Found member or null</returns>
        DataTypeMember FindMemberByName(DataType parent, string memberName);

        /// <summary>
        /// Finds a member in a data type and renames it with a new name.
        /// </summary>
        /// <param name="dataTypeMember">Data member</param>
        /// <param name="newName">New member name</param>
        /// <returns><see langword="true"/>if the member has been renamed; otherwise <see langword="false"/></returns>
        bool RenameMember(DataTypeMember dataTypeMember, string newName);

        /// <summary>
        /// Gets a member position in an member collection. The member <paramref name="member"/> of a data type <paramref name="dataType"/>
        /// must be identified inside a member collection. The method additionally checks that the member is defined in a correct file.
        /// Returns -1 if one of the above checks is failed.
        /// </summary>
        /// <param name="dataType">Data type to search</param>
        /// <param name="member">Member to identify in a data type member</param>
        /// <returns>A member position or -1</returns>
        int GetMemberPosition(DataType dataType, DataTypeMember member);

        /// <summary>
        /// Changes type and size of member of <see cref="DataTypeStructure"/>.
        /// </summary>
        /// <param name="dataTypeMember">Data member</param>
        /// <param name="newType">New type</param>
        /// <param name="newSize">New size</param>
        /// <returns><see langword="true"/>if the member has been changed; otherwise <see langword="false"/></returns>
        bool ChangeType(DataTypeStructureMember dataTypeMember, string newType, string newSize);

        /// <summary>
        /// Changes dimensions of member of <see cref="DataTypeStructure"/>.
        /// </summary>
        /// <param name="dataTypeMember">Data member</param>
        /// <param name="newDimensions">New dimensions</param>
        /// <returns><see langword="true"/>if the member has been changed; otherwise <see langword="false"/></returns>
        bool ChangeDimensionsMember(DataTypeStructureMember dataTypeMember, string newDimensions);


        /// <summary>
        /// Changes initial Value of member of <see cref="DataTypeStructure"/>.
        /// </summary>
        /// <param name="dataTypeMember">Data member</param>
        /// <param name="newInitialValue">New initial value</param>
        /// <returns><see langword="true"/>if the member has been changed; otherwise <see langword="false"/></returns>
        bool ChangeInitialValueMember(DataTypeStructureMember dataTypeMember, string newInitialValue);

        /// <summary>
        /// Changes comment member or a data type
        /// </summary>
        /// <param name="dataType">Data member or a data type <see cref="IGlobalItem"/></param>
        /// <param name="newComment">New comment</param>
        /// <returns><see langword="true"/>if the member has been changed; otherwise <see langword="false"/></returns>
        bool ChangeComment(IGlobalItem dataType, string newComment);

        /// <summary>
        /// Changes a base attribute of a <see cref="DataTypeBitField"/>.
        /// </summary>
        /// <param name="dataType">Data type</param>
        /// <param name="newBase">New base</param>
        /// <returns><see langword="true"/>if the member has been changed; otherwise <see langword="false"/></returns>
        bool ChangeBitFieldBaseMember(DataTypeBitField dataType, string newBase);

        /// <summary>
        /// Changes enum member value of <see cref="DataTypeBitField"/>.
        /// </summary>
        /// <param name="dataTypeMember">Data member</param>
        /// <param name="newValue">New value</param>
        /// <returns><see langword="true"/>if the member has been changed; otherwise <see langword="false"/></returns>
        bool ChangeEnumValueMember(DataTypeEnumMember dataTypeMember, int newValue);

        /// <summary>
        /// Moves a member from the old data type to the new one. The member <paramref name="memberToMove"/> is identified by its type (member collection) and its values.
        /// To declare the member properly in new data type attributes the <see cref="IGlobalItem.DeclaredFileName"/> properties should be assigned a value from the new data type.
        /// </summary>
        /// <param name="oldDataType">Old data type to delete member</param>
        /// <param name="newDataType">New data type to add member</param>
        /// <param name="memberToMove">Member name to remove.</param>
        /// <param name="index">Position at which the member is declared in a data type <paramref name="newDataType"/></param>
        /// <returns><see langword="true"/>if the member has been moved; otherwise <see langword="false"/></returns>
        bool MoveMember(DataType oldDataType, DataType newDataType, DataTypeMember memberToMove, int index);

        /// <summary>
        /// Notification that an import has finished, letting the editor refresh state it deferred
        /// during the import.
        /// </summary>
        void ImportExecuted();

        /// <summary>
        /// Maps each data type that depends on dataType to the members that refer to it; call this
        /// before DeleteDataType to see what a delete would affect.
        /// </summary>
        IDictionary<DataType, List<IGlobalItemWithTypeAndDimensions>> GetMembersDependOn(DataType dataType);
    }
}
