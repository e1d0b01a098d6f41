namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Describes the type of IEC statement. Must be IEC compliant.
    /// </summary>
    public enum StatementType
    {
        /// <summary>Type not set.</summary>
        None = 0,

        /// <summary>The first enum.</summary>
        First = 0,

        /// <summary>IF statement.</summary>
        IF = First + 1,

        /// <summary>IF .. ELSEIF .. ELSE .. ENIF statements.</summary>
        ELSEIF = IF + 1,

        /// <summary>ELSE statement.</summary>
        ELSE = ELSEIF + 1,

        /// <summary>ENDIF statement.</summary>
        ENDIF = ELSE + 1,

        /// <summary>WHILE statement.</summary>
        WHILE = ENDIF + 1,

        /// <summary>WEND statement.</summary>
        WEND = WHILE + 1,

        /// <summary>REPEAT statement.</summary>
        REPEAT = WEND + 1,

        /// <summary>UNTIL statement.</summary>
        UNTIL = REPEAT + 1,

        /// <summary>SELECT .. CASE statement.</summary>
        SELECT_CASE = UNTIL + 1,

        /// <summary>CASE statement.</summary>
        CASE = SELECT_CASE + 1,

        /// <summary>CASE ELSE statement.</summary>
        CASE_ELSE = CASE + 1,

        /// <summary>END CASE statement.</summary>
        END_CASE = CASE_ELSE + 1,

        /// <summary>FOR loop.</summary>
        FOR = END_CASE + 1,

        /// <summary>NEXT statement.</summary>
        NEXT = FOR + 1,

        /// <summary>EXIT statement.</summary>
        EXIT_LOOP = NEXT + 1,

        /// <summary>RETURN statement.</summary>
        RETURN = EXIT_LOOP + 1,

        /// <summary>The last enum.</summary>
        Last = RETURN + 1
    }
}
