/*
 * Builds descriptive information about a named type for tooltips and verbose type renderers. A
 * name is resolved in a fixed order: first as a predefined block in the DBReg registry, then as a
 * program through DBSrv, then as a user defined type through DBSrv. A returned id of 0 means "not
 * found" and moves the search to the next lookup. GetTypeComment returns only comment text, while
 * GetTypeDetailedInfo also gathers the type's member variables into a DetailedTypeInfo whose
 * parallel Children arrays hold names, type names, categories and ids. FormatDetailedTypeInfo then
 * turns such an object into multi-line text listing inputs, in-outs and outputs, and native string
 * reads are made while the matching LockStringValueBuffer scope is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Holds one type's comments plus its member variables as parallel arrays. The array setters
    /// are private, so the arrays are filled only inside this class, by GetTypeDetailedInfo.
    /// </summary>
    public class DetailedTypeInfo
    {
        #region Properties

        /// <summary>
        /// The name of the item including arrays and references
        /// </summary>
        public string[] ChildrenNames { get; private set; }

        /// <summary>
        /// The name of the type of that item
        /// </summary>
        public string[] ChildrenTypes { get; private set; }
        /// <summary>
        /// Category of each child (input, output, private, public, in-out or bit), at the same
        /// index as in ChildrenNames, ChildrenTypes and ChildrenIDs. FormatDetailedTypeInfo relies
        /// on this to sort children into sections. Like the other Children arrays, it stays null
        /// when the type has no children.
        /// </summary>
        public DetailedTypeInfoChild[] ChildrenElementTypes { get; private set;  }

        /// <summary>
        /// The item ids in the ChildrenNames array
        /// This is only valid for private variable blocks like those returned from GetTypeInfoAtId()
        /// </summary>
        public uint[] ChildrenIDs { get; private set; }

        /// <summary>
        /// Type comment as in Add on library
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Additional comment for this type as in Add on library
        /// </summary>
        public string CommentLong { get; set; }

        /// <returns>Whether or the selected type contains hierarchical structure (as many elements are also of complex structures)</returns>
        public bool IsComplex
        {
            get
            {
                // A null array and an empty array both count as not complex. A predefined block
                // with zero pins, or a program whose variables were not listed, therefore reports
                // false.
                return (this.ChildrenNames != null && this.ChildrenNames.Length != 0);
            }
        }
        
        /// <summary>
        /// Whether or not the type is user defined
        /// </summary>
        public bool IsUserDefined { get; set; }
        #endregion


        /// <summary>
        /// Get the type comment for the specified type. 
        /// </summary>
        /// <param name="clientID">The client id requesting the information - used to protect against being able to view variables the client doesn't have access to</param>
        /// <param name="projectID">The project to view the information in</param>
        /// <param name="displayName">The name of the type</param>
        /// <returns>A string containing the comment or an empty string of no type is found with that displayname</returns>
        public static string GetTypeComment(uint clientID, uint projectID, string displayName)
        {
            // DBReg holds the predefined blocks and is searched before the project. A project
            // program or type with the same name as a predefined block is therefore never reached
            // here.
            uint typeID = DBReg.FindBlock(displayName);
            string comment = string.Empty;
            string longComment = string.Empty;
            // A zero id means the name is not a predefined block.
            if (typeID != 0)
            {               
                // Text from FunctionBlocks takes precedence. The registry comments are read only
                // when it yields null or empty, so when it yields text, longComment stays empty.
                comment = FunctionBlocks.GetBlockInfo(displayName);
                if(string.IsNullOrEmpty(comment))
                {
                    StringBuilder commentStr = null;
                    // The length query gives the text size and one extra character is allocated.
                    // The builder's Capacity is passed as the buffer size to GetComment, which
                    // writes into the builder. Kind 1 fills the short comment here and kind 2 the
                    // long one below.
                    commentStr = new StringBuilder((int)DBReg.GetCommentLength(1, 1, displayName) + 1);
                    DBReg.GetComment(1, 1, displayName, commentStr, (uint)commentStr.Capacity);
                    comment = commentStr.ToString();

                    commentStr = new StringBuilder((int)DBReg.GetCommentLength(2, 1, displayName) + 1);
                    DBReg.GetComment(2, 1, displayName, commentStr, (uint)commentStr.Capacity);
                    longComment = commentStr.ToString();
                }
            }
            else
            {
                // Not a predefined type, let's check if it's a defined program
                typeID = DBSrv.FindProgram(clientID, projectID, displayName);

                // A program was found. Its comment kind 2u goes to comment and kind 3u to
                // longComment, each read with a length one larger than the reported one.
                if (typeID != 0)
                {
                    // It is a program, get the comment and the long comment
                    uint length = 0;
                    length = DBSrv.GetCommentLength(clientID, projectID, typeID, 2u) + 1;
                    comment = DBSrv.GetComment(clientID, projectID, typeID, 2u, length);
                    length = DBSrv.GetCommentLength(clientID, projectID, typeID, 3u) + 1;
                    longComment = DBSrv.GetComment(clientID, projectID, typeID, 3u, length);
                }
                else
                {
                    // Not a program either, it might be a user defined type
                    typeID = DBSrv.FindType(clientID, projectID, displayName);

                    // Reached only when the name is neither a predefined block nor a program. If
                    // this lookup also returns 0, both strings stay empty and the method returns
                    // an empty string.
                    if (typeID != 0)
                    {
                        // It is a user defined type, get the comment and the long comment
                        uint length = 0;
                        length = DBSrv.GetCommentLength(clientID, projectID, typeID, 2u) + 1;
                        if (length > 0)
                        {
                            comment = DBSrv.GetComment(clientID, projectID, typeID, 2u, length);
                        }

                        length = DBSrv.GetCommentLength(clientID, projectID, typeID, 3u) + 1;
                        if (length > 0)
                        {
                            longComment = DBSrv.GetComment(clientID, projectID, typeID, 3u, length);
                        }
                    }
                }
            }

            // The long comment is only a fallback, returned when the short comment is null or
            // empty. For example, a program with an empty short comment and the long comment
            // "Mixes two inputs" yields "Mixes two inputs".
            if (!string.IsNullOrEmpty(comment))
            {
                return comment;
            }
            else
            {
                return longComment;
            }
        }

        /// <summary>
        /// Gets a more verbose pretty version of the Argument/member variables of the type and the comments for those variables - can be used for things such as tooltips and basic verbose type renderers
        /// </summary>
        /// <param name="clientID">The client requesting the data</param>
        /// <param name="projectID">The project to use for getting the data</param>
        /// <param name="displayName">The display name for the type</param>
        /// <returns>the object containing the pretty type info</returns>
        public static DetailedTypeInfo GetTypeDetailedInfo(uint clientID, uint projectID, string displayName)
        {
            // The whole lookup runs inside this DBSrv buffer lock. The lock object is disposed at
            // the end of the using block, after the result is built, so every DBSrv string read
            // below happens while it is held.
            using(DBSrv.LockStringValueBuffer())
            {
                // Buffers for the types for the FBI pins and the type info and comments for the fully qualified name
                string[] inputTypes = null;
                string[] outputTypes = null;
                string[] privateTypes = null;
                string[] publicTypes = null;
                string[] inoutTypes = null;
                // Bit names are filled only for user defined bit-field types, and in the result
                // they always get an empty type string.
                string[] bitNames = null;

                // Buffers for the actual FBI names themselves and the new variable names
                string[] inputs = null;
                string[] outputs = null;
                string[] privates = null;
                string[] publics = null;
                string[] inouts = null;

                // Buffers for the ids of the private variables
                uint[] privateIds = null;

                // Buffers for the ids of the public variables
                uint[] publicIds = null;

                // The info for the type type / load type (S/R/T/FT)
                uint flags = 0;
                uint loadType = 0;

                // The item counts for input/output/private/public/in-out and bit field respectively
                uint numInput = 0;
                // The counters double as array sizes. Each branch first counts members per
                // category and then allocates arrays of exactly these sizes. Finally the sum of
                // all six counters sets the number of children.
                uint numOutput = 0;
                uint numPrivate = 0;
                uint numPublic = 0;
                uint numInout = 0;
                uint numBit = 0;

                // Query buffer for the types of the items
                uint qType = 0;

                // First, check if it's a predefined type
                uint fbiType = DBReg.FindBlock(displayName);

                // The index for the recusive list creation to make things easy
                int index = 0;

                // Both strings stay empty when the name resolves to nothing, which gives a
                // DetailedTypeInfo with null Children arrays and empty comments.
                string comment = string.Empty;
                string longComment = string.Empty;

                // Stays false for predefined blocks and for names that are not found. It is set
                // true only in the program and user type branches.
                bool isUserDefined = false;

                // Predefined block: only input and output pins are collected, so no private,
                // public, in-out or bit children appear for it.
                if (fbiType != 0)
                {
                    isUserDefined = false;
                    // If it is a predefined type, get the FBI info from the database
                    using (DBReg.LockStringValueBuffer())
                    {
                        // GetBlockDesc reports the input and output pin counts through numInput
                        // and numOutput, and these counts size the pin arrays below.
                        DBReg.GetBlockDesc(fbiType, ref flags, ref loadType, ref numInput, ref numOutput);
                    }

                    // Same comment lookup as in GetTypeComment: FunctionBlocks text first, and
                    // registry kinds 1 and 2 only when that text is empty.
                    comment = FunctionBlocks.GetBlockInfo(displayName);
                    if (string.IsNullOrEmpty(comment))
                    {
                        StringBuilder commentStr = null;
                        commentStr = new StringBuilder((int)DBReg.GetCommentLength(1, 1, displayName) + 1);
                        DBReg.GetComment(1, 1, displayName, commentStr, (uint)commentStr.Capacity);
                        comment = commentStr.ToString();

                        commentStr = new StringBuilder((int)DBReg.GetCommentLength(2, 1, displayName) + 1);
                        DBReg.GetComment(2, 1, displayName, commentStr, (uint)commentStr.Capacity);
                        longComment = commentStr.ToString();
                    }

                    // The number of Input/Output/Outputs are fixed length and defined by the type
                    inputs = new string[numInput];
                    outputs = new string[numOutput];
                    inputTypes = new string[numInput];
                    outputTypes = new string[numOutput];

                    // Input/Output/Outputs are both stored as strings
                    for (uint i = 0; i < numInput; ++i)
                    {
                        // Each pin is read under its own DBReg lock. The returned name and type
                        // pointers are therefore converted to managed strings before the lock is
                        // released.
                        using(DBReg.LockStringValueBuffer())
                        {
                            // A null pin name becomes an empty string. The pin type string is
                            // stored as PtrToStringUnicode returns it.
                            var str = Marshal.PtrToStringUni(DBReg.GetBlockInput(fbiType, i, ref qType));
                            inputs[i] = str ?? string.Empty;
                            inputTypes[i] = str = PtrToString.PtrToStringUnicode(DBReg.GetBlockInputPinTypeName(fbiType, i));
                        }
                    }

                    // Outputs follow the same pattern as inputs and fill indices 0 to numOutput-1.
                    for (uint i = 0; i < numOutput; ++i)
                    {
                        using(DBReg.LockStringValueBuffer())
                        {
                            // The qType value filled here is overwritten on each pin and does not
                            // affect which array the pin goes into.
                            var str = Marshal.PtrToStringUni(DBReg.GetBlockOutput(fbiType, i, ref qType));
                            outputs[i] = str ?? string.Empty;
                            outputTypes[i] = str = PtrToString.PtrToStringUnicode(DBReg.GetBlockOutputPinTypeName(fbiType, i));
                        }
                    }
                }
                else
                {
                    // Not a predefined type, let's check if it's a defined program
                    fbiType = DBSrv.FindProgram(clientID, projectID, displayName);
                    
                    // A program was found. Its comments are always read, but its variables are
                    // listed only when the condition below holds.
                    if (fbiType != 0)
                    {
                        isUserDefined = true;

                        // It is a program, the access flags, public/private/in-out block indeces 
                        uint isProject = 0, publicBlockIdx = 0, privateBlockIdx = 0;
                        // publicBlockIdx is tested below with bit 16u as one of the conditions for
                        // listing the program's variables.
                        DBSrv.GetProgramDesc(clientID, projectID, fbiType, out isProject, out publicBlockIdx, out privateBlockIdx);

                        uint length = 0;
                        // Comment kind 2u fills comment and kind 3u fills longComment. Unlike in
                        // GetTypeComment, both are kept in the result rather than one being
                        // chosen.
                        length = DBSrv.GetCommentLength(clientID, projectID, fbiType, 2u) + 1;
                        comment = DBSrv.GetComment(clientID, projectID, fbiType, 2u, length);
                        length = DBSrv.GetCommentLength(clientID, projectID, fbiType, 3u) + 1;
                        longComment = DBSrv.GetComment(clientID, projectID, fbiType, 3u, length);

                        // Properties 4u and 2u are read as text, and below only whether they are
                        // empty matters.
                        string type = DBSrv.GetProperty(clientID, projectID, fbiType, 4u);
                        string lck = DBSrv.GetProperty(clientID, projectID, fbiType, 2u);
                        // When property 4u holds non-whitespace text, every variable of the
                        // program is classified as public, whatever its option bits.
                        bool isLockable = !string.IsNullOrWhiteSpace(type);
                        // Variables are listed only if property 4u or 2u is non-empty, or if bit
                        // 16u is set in publicBlockIdx. Otherwise the program yields comments but
                        // no children. A whitespace-only property 4u passes this test but leaves
                        // isLockable false, so the variables are then split by their option bits.
                        if (!string.IsNullOrEmpty(type) || !string.IsNullOrEmpty(lck) || (publicBlockIdx & 16u) != 0)
                        {
                            // The program's variables are found through a group looked up by the
                            // same display name. A zero group id leaves all counts at zero and all
                            // arrays null.
                            uint groupID = DBSrv.FindGroup(clientID, projectID, displayName);
                            if (groupID != 0)
                            {
                                // GetVars fills the array with numVars variable ids. These ids are
                                // used for the descriptor queries and are also stored as the ids
                                // of private and public children.
                                uint numVars = DBSrv.GetNbVar(clientID, projectID, groupID);
                                uint[] variables = new uint[numVars];
                                DBSrv.GetVars(clientID, projectID, groupID, variables);

                                // Loop through all the variables in the program and record the number of each type
                                for (int i = 0; i < numVars; ++i)
                                {
                                    // First pass: it only counts per category. Names and types are
                                    // read in the second pass, once the arrays can be sized.
                                    uint nameGroup = 0;
                                    uint nameType = 0;
                                    uint nameIndex = 0;
                                    uint nameOption = 0;
                                    DBSrv.GetVarDesc(clientID, projectID, groupID, variables[i], ref nameGroup, ref nameType, ref nameIndex, ref nameOption);

                                    // Classification order is fixed: lockable first, then bit 8u
                                    // (input, or in-out when 64u is also set), then bit 16u
                                    // (output), else private. A variable with both 8u and 16u
                                    // therefore counts as an input, not an output.
                                    if (isLockable)
                                    {
                                        ++numPublic;
                                    }
                                    else if ((nameOption & 8u) != 0)
                                    {
                                        // Input output or inout
                                        ++numInput;
                                        // Every variable with bit 8u is first counted as an input
                                        // and moved to in-out if bit 64u is also set. Example:
                                        // option 8u|64u gives numInput +1 -1 = 0 and numInout +1,
                                        // while option 8u alone leaves numInput +1.
                                        if ((nameOption & 64u) != 0)
                                        {
                                            --numInput;
                                            ++numInout;
                                        }
                                    }
                                    else if ((nameOption & 16u) != 0)
                                    {
                                        // Just output
                                        ++numOutput;
                                    }
                                    else
                                    {
                                        // Private
                                        ++numPrivate;
                                    }
                                }

                                // We now know the lengths of each array, so create them now
                                inputs = new string[numInput];
                                // Arrays are sized exactly from the counts. An empty category gets
                                // a zero-length array rather than null.
                                outputs = new string[numOutput];
                                privates = new string[numPrivate];
                                publics = new string[numPublic];
                                inouts = new string[numInout];
                                inputTypes = new string[numInput];
                                outputTypes = new string[numOutput];
                                privateTypes = new string[numPrivate];
                                publicTypes = new string[numPublic];
                                inoutTypes = new string[numInout];
                                privateIds = new uint[numPrivate];
                                publicIds = new uint[numPublic];

                                // One write cursor per category, advanced each time a variable is
                                // placed in that category.
                                uint inputInd = 0;
                                uint outputInd = 0;
                                uint privateInd = 0;
                                uint inoutInd = 0;
                                uint publicInd = 0;

                                // The second pass must classify each variable with the same tests,
                                // in the same order, as the first pass. Any difference would make
                                // a cursor run past the end of its array.
                                for (int i = 0; i < numVars; ++i)
                                {
                                    uint varGroup = 0;
                                    uint varType = 0;
                                    uint varIndex = 0;
                                    uint varOption = 0;

                                    // Get the varType, varGroup and varOption (input/output/etc) for the value
                                    string varName = Marshal.PtrToStringUni(DBSrv.GetVarDesc(clientID, projectID, groupID, variables[i], ref varType, ref varGroup, ref varIndex, ref varOption));
                                    // The type id returned by reference from GetVarDesc is turned
                                    // into its type name through GetTypeDesc.
                                    string varTypeStr = Marshal.PtrToStringUni(DBSrv.GetTypeDesc(clientID, projectID, varType, out qType));

                                    // Public and private children keep their variable id so
                                    // callers can address them later. Inputs, outputs and in-outs
                                    // get id 0 when copied into the result.
                                    if (isLockable)
                                    {
                                        publics[publicInd] = varName;
                                        publicTypes[publicInd] = varTypeStr;
                                        publicIds[publicInd] = variables[i];
                                        ++publicInd;
                                    }
                                    else if ((varOption & 8u) != 0)
                                    {
                                        // Input output or inout
                                        if ((varOption & 64u) != 0)
                                        {
                                            // An in-out needs bit 64u together with bit 8u. Bit
                                            // 64u without 8u does not make an in-out.
                                            inouts[inoutInd] = varName;
                                            inoutTypes[inoutInd] = varTypeStr;
                                            ++inoutInd;
                                        }
                                        else
                                        {
                                            // Plain inputs keep the order in which GetVars
                                            // returned them.
                                            inputs[inputInd] = varName;
                                            inputTypes[inputInd] = varTypeStr;
                                            ++inputInd;
                                        }
                                    }
                                    else if ((varOption & 16u) != 0)
                                    {
                                        // Just output
                                        outputs[outputInd] = varName;
                                        outputTypes[outputInd] = varTypeStr;
                                        ++outputInd;
                                    }
                                    else
                                    {
                                        // Private
                                        privates[privateInd] = varName;
                                        privateTypes[privateInd] = varTypeStr;
                                        privateIds[privateInd] = variables[i];
                                        ++privateInd;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // Not a program either, it might be a user defined type
                        fbiType = DBSrv.FindType(clientID, projectID, displayName);

                        // User defined type: after the comments are read, its type flags decide
                        // whether bit names (512u) or structure members (mask 248u) are collected.
                        // A type with neither set yields only comments.
                        if (fbiType != 0)
                        {
                            isUserDefined = true;

                            // It is a user defined type, get the comment and the long comment
                            uint length = 0;
                            // Same comment reads as for programs: kind 2u goes to comment and kind
                            // 3u to longComment.
                            length = DBSrv.GetCommentLength(clientID, projectID, fbiType, 2u) + 1;
                            if (length > 0)
                            {
                                comment = DBSrv.GetComment(clientID, projectID, fbiType, 2u, length);
                            }

                            length = DBSrv.GetCommentLength(clientID, projectID, fbiType, 3u) + 1;
                            if (length > 0)
                            {
                                longComment = DBSrv.GetComment(clientID, projectID, fbiType, 3u, length);
                            }

                            // GetTypeDesc is called here only for its flags output, inside a
                            // nested DBSrv lock.
                            uint userTypeFlags = 0;
                            using(DBSrv.LockStringValueBuffer())
                            {
                                DBSrv.GetTypeDesc(clientID, projectID, fbiType, out userTypeFlags);
                            }

                            // Bit 512u is tested first, so a type that also has bits in 248u is
                            // still treated as a bit field.
                            if ((userTypeFlags & 512u) != 0)
                            {
                                // Bit names come from IECObjectBitField in list order. An empty
                                // list leaves bitNames null and numBit 0, so no bit children are
                                // added.
                                List<string> bitNameList = IECObjectBitField.GetBitNames(clientID, projectID, fbiType);
                                if (bitNameList.Count > 0)
                                {
                                    numBit = (uint)bitNameList.Count;
                                    bitNames = new string[numBit];
                                    index = 0;
                                    foreach(string bitName in bitNameList) 
                                    {
                                        bitNames[index++] = bitName;
                                    }
                                }
                            }
                            else if ((userTypeFlags & 248u) != 0)
                            {
                                // When bit 8u of the type flags is set, every member is classified
                                // as public, as every variable is for a lockable program.
                                bool isT = ((userTypeFlags & 8u) == 8u);

                                // Structured types: collect their members
                                uint numMembers = DBSrv.GetNbTypeParam(clientID, projectID, fbiType);
                                // GetNbTypeParam gives the member count. Zero skips both passes
                                // and leaves all category arrays null.
                                if (numMembers > 0)
                                {
                                    uint[] params_ = new uint[numMembers];
                                    // The count actually written by GetTypeParams replaces the
                                    // first one and bounds both passes. If it is 0, the counting
                                    // pass is skipped and the arrays below are allocated with zero
                                    // length.
                                    numMembers = DBSrv.GetTypeParams(clientID, projectID, fbiType, params_);
                                    if(numMembers > 0)
                                    {
                                        for (uint i = 0; i < numMembers; ++i)
                                        {
                                            uint varGroup = 0;
                                            uint varType = 0;
                                            uint varParam = params_[i];
                                            uint varIndex = 0;
                                            uint varOption = 0;

                                            // The member's variable group is fetched first and
                                            // passed to GetVarDesc together with the parameter id.
                                            // varType comes back by reference and identifies the
                                            // member's type.
                                            string varName = PtrToString.PtrToStringUnicode(DBSrv.GetVarDesc(clientID, projectID, DBSrv.GetVarGroup(clientID, projectID, varParam), varParam, ref varType, ref varGroup, ref varIndex, ref varOption));
                                            // Members with an empty name or an empty type name are
                                            // skipped. The second pass applies the same filter, so
                                            // counts and write positions stay aligned.
                                            if (!string.IsNullOrEmpty(varName))
                                            {
                                                // This call overwrites userTypeFlags with the member
                                                // type's flags. The branch on 512u and 248u and the
                                                // isT value were decided earlier, so they are
                                                // unaffected.
                                                string varTypeStr = PtrToString.PtrToStringUnicode(DBSrv.GetTypeDesc(clientID, projectID, varType, out userTypeFlags));
                                                if (!string.IsNullOrEmpty(varTypeStr))
                                                {
                                                    if (isT)
                                                    {
                                                        ++numPublic;
                                                    }
                                                    else if ((varOption & 8u) != 0)
                                                    {
                                                        // Input output or inout
                                                        if ((varOption & 64u) != 0)
                                                        {
                                                            ++numInout;
                                                        }
                                                        else
                                                        {
                                                            ++numInput;
                                                        }
                                                    }
                                                    else if ((varOption & 16u) != 0)
                                                    {
                                                        // Just output
                                                        ++numOutput;
                                                    }
                                                    else
                                                    {
                                                        // Private
                                                        ++numPrivate;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // We now know the lengths of each array, so create them now
                                    inputs = new string[numInput];
                                    // Allocated whenever the type reported at least one member,
                                    // even if every member was filtered out; in that case all
                                    // arrays are zero-length.
                                    outputs = new string[numOutput];
                                    privates = new string[numPrivate];
                                    publics = new string[numPublic];
                                    inouts = new string[numInout];
                                    inputTypes = new string[numInput];
                                    outputTypes = new string[numOutput];
                                    privateTypes = new string[numPrivate];
                                    publicTypes = new string[numPublic];
                                    inoutTypes = new string[numInout];
                                    privateIds = new uint[numPrivate];
                                    publicIds = new uint[numPublic];

                                    // Write cursors for the second pass. Each one ends equal to
                                    // its category count when both passes agree.
                                    uint inputInd = 0;
                                    uint outputInd = 0;
                                    uint privateInd = 0;
                                    uint inoutInd = 0;
                                    uint publicInd = 0;

                                    // The second pass repeats the member queries and the same
                                    // filters, placing each remaining member at the next cursor of
                                    // its category.
                                    for (uint i = 0; i < numMembers; ++i)
                                    {
                                        uint varGroup = 0;
                                        uint varType = 0;
                                        uint varParam = params_[i];
                                        uint varIndex = 0;
                                        uint varOption = 0;

                                        string varName = PtrToString.PtrToStringUnicode(DBSrv.GetVarDesc(clientID, projectID, DBSrv.GetVarGroup(clientID, projectID, varParam), varParam, ref varType, ref varGroup, ref varIndex, ref varOption));

                                        if (!string.IsNullOrEmpty(varName))
                                        {
                                            string varTypeStr = PtrToString.PtrToStringUnicode(DBSrv.GetTypeDesc(clientID, projectID, varType, out userTypeFlags));
                                            if (!string.IsNullOrEmpty(varTypeStr))
                                            {
                                                // Same precedence as in the counting pass: isT
                                                // first, then 8u (in-out when 64u is set), then 16u,
                                                // else private.
                                                if (isT)
                                                {
                                                    publics[publicInd] = varName;
                                                    publicTypes[publicInd] = varTypeStr;
                                                    // For type members, the parameter id is stored as
                                                    // the child id of public and private members.
                                                    publicIds[publicInd] = varParam;
                                                    ++publicInd;
                                                }
                                                else if ((varOption & 8u) != 0)
                                                {
                                                    // Input output or inout
                                                    if ((varOption & 64u) != 0)
                                                    {
                                                        inouts[inoutInd] = varName;
                                                        inoutTypes[inoutInd] = varTypeStr;
                                                        ++inoutInd;
                                                    }
                                                    else
                                                    {
                                                        inputs[inputInd] = varName;
                                                        inputTypes[inputInd] = varTypeStr;
                                                        ++inputInd;
                                                    }
                                                }
                                                else if ((varOption & 16u) != 0)
                                                {
                                                    // Just output
                                                    outputs[outputInd] = varName;
                                                    outputTypes[outputInd] = varTypeStr;
                                                    ++outputInd;
                                                }
                                                else
                                                {
                                                    // Private
                                                    privates[privateInd] = varName;
                                                    privateTypes[privateInd] = varTypeStr;
                                                    privateIds[privateInd] = varParam;
                                                    ++privateInd;
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                // Assembling the result: the categories are joined in a fixed order, inputs,
                // outputs, privates, publics, in-outs, bits, into the parallel Children arrays.
                DetailedTypeInfo dti = new DetailedTypeInfo();
                dti.IsUserDefined = isUserDefined;

                // numChildren is the sum of all six counters. Example: a program with 2 inputs, 1
                // output and 3 privates gives 6, with indices 0-1 for the inputs, 2 for the output
                // and 3-5 for the privates.
                uint numChildren = 0;
                if (numInput > 0)
                {
                    numChildren += numInput;
                }
                if (numOutput > 0)
                {
                    numChildren += numOutput;
                }

                if (numPrivate > 0)
                {
                    numChildren += numPrivate;
                }
                if (numPublic > 0)
                {
                    numChildren += numPublic;
                }
                if (numInout > 0)
                {
                    numChildren += numInout;
                }
                if (numBit > 0)
                {
                    numChildren += numBit;
                }

                // With no children, the four arrays stay null. The copy loops below then do
                // nothing, because each source array is null or zero-length.
                if (numChildren > 0)
                {
                    // All four arrays share one length, so an index refers to the same child in
                    // each of them.
                    dti.ChildrenNames = new string[numChildren];
                    dti.ChildrenTypes = new string[numChildren];
                    dti.ChildrenElementTypes = new DetailedTypeInfoChild[numChildren];
                    dti.ChildrenIDs = new uint[numChildren];
                }

                // index is shared across all copy loops, so each loop continues where the previous
                // one stopped. The order of the loops fixes the order of the children.
                index = 0;
                if (inputs != null)
                {
                    for (int i = 0; i < inputs.Length; i++, index++)
                    {
                        dti.ChildrenNames[index] = inputs[i];
                        dti.ChildrenTypes[index] = inputTypes[i];
                        dti.ChildrenElementTypes[index] = DetailedTypeInfoChild.Input;
                        // Inputs, outputs, in-outs and bits store id 0. Only private and public
                        // children carry a real id.
                        dti.ChildrenIDs[index] = 0;
                    }
                }

                if (outputs != null)
                {
                    for (int i = 0; i < outputs.Length; i++, index++)
                    {
                        dti.ChildrenNames[index] = outputs[i];
                        dti.ChildrenTypes[index] = outputTypes[i];
                        dti.ChildrenElementTypes[index] = DetailedTypeInfoChild.Output;
                        dti.ChildrenIDs[index] = 0;
                    }
                }

                if (privates != null)
                {
                    for (int i = 0; i < privates.Length; i++, index++)
                    {
                        dti.ChildrenNames[index] = privates[i];
                        dti.ChildrenTypes[index] = privateTypes[i];
                        dti.ChildrenElementTypes[index] = DetailedTypeInfoChild.Private;
                        dti.ChildrenIDs[index] = privateIds[i];
                    }
                }

                if (publics != null)
                {
                    for (int i = 0; i < publics.Length; i++, index++)
                    {
                        dti.ChildrenNames[index] = publics[i];
                        dti.ChildrenTypes[index] = publicTypes[i];
                        dti.ChildrenElementTypes[index] = DetailedTypeInfoChild.Public;
                        dti.ChildrenIDs[index] = publicIds[i];
                    }
                }

                if (inouts != null)
                {
                    for (int i = 0; i < inouts.Length; i++, index++)
                    {
                        dti.ChildrenNames[index] = inouts[i];
                        dti.ChildrenTypes[index] = inoutTypes[i];
                        dti.ChildrenElementTypes[index] = DetailedTypeInfoChild.INOUT;
                        dti.ChildrenIDs[index] = 0;
                    }
                }

                if (bitNames != null)
                {
                    for (int i = 0; i < bitNames.Length; i++, index++)
                    {
                        dti.ChildrenNames[index] = bitNames[i];
                        // Bit children have no type name, so their type is an empty string.
                        dti.ChildrenTypes[index] = string.Empty;
                        dti.ChildrenElementTypes[index] = DetailedTypeInfoChild.Bit;
                        dti.ChildrenIDs[index] = 0;
                    }
                }

                dti.Comment = comment;
                dti.CommentLong = longComment;

                return dti;
            }
        }

        /// <summary>
        /// Turns the returned object of GetTypeDetailedInfo() into a pretty formatted string
        /// </summary>
        /// <param name="displayName">Type name</param>
        /// <param name="dti">the info to pretty print</param>
        public static string FormatDetailedTypeInfo(string displayName, DetailedTypeInfo dti)
        {
            // Generate the formatted tooltip to show detailed information about the type
            StringBuilder tooltip = new StringBuilder();

            // Type name and short commment
            tooltip.Append(displayName);
            // The short comment goes on the same line after " : ", and the long comment on its own
            // line. Example: name "MyFb" with comment "Adds values" and no long comment starts the
            // text as "MyFb : Adds values".
            if (!string.IsNullOrEmpty(dti.Comment))
            {
                tooltip.Append(" : ");
                tooltip.Append(dti.Comment);
            }

            // and long comment, if available
            if (!string.IsNullOrEmpty(dti.CommentLong))
            {
                // Lines are separated with CRLF here and in every section below.
                tooltip.Append("\r\n");
                tooltip.Append(dti.CommentLong);
            }

            // List of inputs
            List<string> inputNames = null;
            List<string> inputTypes = null;

            // List of in-outs
            List<string> inoutNames = null;
            List<string> inoutTypes = null;

            // List of outputs
            List<string> outputNames = null;
            List<string> outputTypes = null;

            // dti must not be null. When ChildrenNames is null, no sections are written and only
            // the name and comments are returned. ChildrenElementTypes and ChildrenTypes are read
            // at the same index, so they must be at least as long as ChildrenNames.
            if (dti.ChildrenNames != null)
            {
                for (int i = 0; i < dti.ChildrenNames.Length; ++i)
                {
                    // Only input, output and in-out children are collected. Private, public and
                    // bit children are left out of the text.
                    if (dti.ChildrenElementTypes[i] == DetailedTypeInfoChild.Input)
                    {
                        // This is an input, create a new list if required, add our values
                        if (inputNames == null)
                        {
                            inputNames = new List<string>();
                            inputTypes = new List<string>();
                        }

                        inputNames.Add(dti.ChildrenNames[i]);
                        inputTypes.Add(dti.ChildrenTypes[i]);
                    }
                    else if (dti.ChildrenElementTypes[i] == DetailedTypeInfoChild.Output)
                    {
                        // This is an output, create a new list if required, add our values
                        if (outputNames == null)
                        {
                            outputNames = new List<string>();
                            outputTypes = new List<string>();
                        }

                        outputNames.Add(dti.ChildrenNames[i]);
                        outputTypes.Add(dti.ChildrenTypes[i]);
                    }
                    else if (dti.ChildrenElementTypes[i] == DetailedTypeInfoChild.INOUT)
                    {
                        // This is an in-out, create a new list if required, add our values
                        if (inoutNames == null)
                        {
                            inoutNames = new List<string>();
                            inoutTypes = new List<string>();
                        }

                        inoutNames.Add(dti.ChildrenNames[i]);
                        inoutTypes.Add(dti.ChildrenTypes[i]);
                    }
                }
            }

            // If there are any inputs, add them to the tooltip.
            if (inputNames != null)
            {
                // A section is written only when its list was created, that is, when at least one
                // child of that category exists. Each section starts with a separator line and a
                // localized heading.
                tooltip.Append("\r\n----------------------");
                tooltip.Append(Localizable.FBIHelpIn);

                for (int i = 0; i < inputNames.Count; i++)
                {
                    // Each entry goes on its own tab-indented line as name:type, for example a new
                    // line, a tab, then IN:BOOL.
                    tooltip.Append(string.Format("\r\n\t{0}:{1}", inputNames[i], inputTypes[i]));
                }
            }

            // If there are any inouts, add them to the tooltip.
            if (inoutNames != null)
            {
                // In-outs are written between inputs and outputs. This differs from the child
                // order in the object, where in-outs come after privates and publics.
                tooltip.Append("\r\n----------------------");
                tooltip.Append(Localizable.FBIHelpINOUT);

                for (int i = 0; i < inoutNames.Count; i++)
                {
                    tooltip.Append(string.Format("\r\n\t{0}:{1}", inoutNames[i], inoutTypes[i]));
                }
            }

            // If there are any outputs, add them to the tooltip.
            if (outputNames != null)
            {
                tooltip.Append("\r\n----------------------");
                tooltip.Append(Localizable.FBIHelpOut);

                for (int i = 0; i < outputNames.Count; i++)
                {
                    tooltip.Append(string.Format("\r\n\t{0}:{1}", outputNames[i], outputTypes[i]));
                }
            }

            return tooltip.ToString();
        }
    }
}
