using System;
using System.Collections.Generic;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Wraps the project key commands. A key type is sent as its integer value: ControllerKey 0,
    /// OemKey 1, UserKey 2.
    /// </summary>
    public class PROJECT_ENCRYPTION: Command
    {
        /// <summary>
        /// Holds the three types of encryption key.
        /// NoKey is set to -1.
        /// </summary>
        public enum KeyType_t
        {
            NoKey = -1,
            ControllerKey,          
            OemKey,
            UserKey
        }


        /// <summary>
        /// Execute set the keytype with the decryption key.
        /// </summary>
        /// <param name="commandQueue">Communications queue object.</param>
        /// <param name="keyType">The type of key</param>
        /// <param name="key">The key, this is a 20 character hexidecmal number.</param>
        /// <param name="context">Cancaller token.</param>
        /// <returns></returns>
        public static bool ExecuteSetDecryptionKey(CommandQueue commandQueue, KeyType_t keyType, string key
            , ICommunicationsContext context)
        {
            // Arguments are placed key first, then type, for example PROJECT_KEY "ABC",2 for a
            // user key. The key text is inserted unescaped, so a quote inside it would end the
            // string.
            return Command.Execute(commandQueue, String.Format("PROJECT_KEY \"{1}\",{0}", (int)keyType, key), context);
        }
        /// <summary>
        /// Executes set unsafe OEM encryption key and provides the means for the OEM to provide
        /// their own encryption/authentication key. This key is persistent (cannot be removed). 
        /// This means that if an OEM key is saved with a project, the only way to recover access to that 
        /// project later is by inserting the same key using this method. 
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="keyType">Type of key.</param>
        /// <param name="fec">The fec.</param>
        /// <param name="key">The key.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static bool ExecuteSetEncryptionKey(CommandQueue commandQueue, KeyType_t keyType, string fec
            , string key, ICommunicationsContext context)
        {
            // ControllerKey cannot be set from here. The method returns false without sending
            // anything.
            if (keyType == KeyType_t.ControllerKey)
                return false;

            return Command.Execute(commandQueue, String.Format("SET_ENCRYPTION_KEY({0},\"{1}\",\"{2}\")", (int)keyType, fec, key), context);
        }

        /// <summary>
        /// Execute validate encryption key provides a simple means of checking the validity of an encryption key. 
        /// This can either be used in a tools to validate a customer entered key before attempting to load a 
        /// project or for advanced diagnostics or in a tutorial which can be used to explain the effects of 
        /// encrypting a project.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="keyType">Type of key.</param>
        /// <param name="context">The context.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteIsEncryptionKey(CommandQueue commandQueue, KeyType_t keyType, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, String.Format("IS_ENCRYPTION_KEY({0})", (int)keyType), context);
        }

        /// <summary>
        /// Executes the validate encryption key, provides a simple means of checking the validity of an encryption key. 
        /// This can either be used in a tools to validate a customer entered key before attempting to load a 
        /// project or for advanced diagnostics or in a tutorial which can be used to explain the effects of 
        /// encrypting a project.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="keyType">Type of key.</param>
        /// <param name="validationKey">The validation key.</param>
        /// <param name="context">The context.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteValidateEncryptionKey(CommandQueue commandQueue, KeyType_t keyType, string validationKey, ICommunicationsContext context)
        {
            // ControllerKey is rejected locally, as in ExecuteSetEncryptionKey.
            if (keyType == KeyType_t.ControllerKey)
                return false;
            
            return Command.Execute(commandQueue, String.Format("VALIDATE_ENCYPTION_KEY({0},\"{1}\")", (int)keyType, validationKey), context);
        }

        /// <summary>
        /// Executes the key registry list, in order to list the currently available key registries.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="encryptionAuthorities">The encryption authority names.</param>
        /// <param name="context">The context.</param>
        /// <returns>True if successful.</returns>
        public static bool ExecuteKeyRegistryList(CommandQueue commandQueue, out IEnumerable<string> encryptionAuthorities, ICommunicationsContext context)
        {
            encryptionAuthorities = null;
            string list = String.Empty;
            // Mode 1 of PROJECT_KEY_REGISTRY lists the names, one per line.
            if (!Command.Execute(commandQueue, "PROJECT_KEY_REGISTRY(1)", out list, context))
                return false;

            // Trimming and then removing empty entries means an empty reply gives an empty
            // sequence, not a single empty name.
            encryptionAuthorities = list.Trim(Jalvador.CommunicationsLibrary.CommandData.split_ch_CR_NL)
                .Split(Jalvador.CommunicationsLibrary.CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries);
            return true;
        }

        /// <summary>
        /// Execute key registry store adds a new key to the encryption key registry file within the controller. 
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="encryptionAuthority">The encryption authority.</param>
        /// <param name="projectKey">The project key.</param>
        /// <param name="keyType">Type of key.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static bool ExecuteKeyRegistryStore(CommandQueue commandQueue, string encryptionAuthority, string projectKey, KeyType_t keyType, ICommunicationsContext context)
        {
            // Mode 2 stores a key under an authority name. The type follows the key as an integer.
            return Command.Execute(commandQueue, String.Format("PROJECT_KEY_REGISTRY(2,\"{0}\",\"{1}\",{2})", encryptionAuthority, projectKey, (int)keyType), context);
        }

        /// <summary>
        /// Execute key registry use.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="encryptionAuthority">The encryption authority.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static bool ExecuteKeyRegistryUse(CommandQueue commandQueue, string encryptionAuthority, ICommunicationsContext context)
        {
            // Mode 3 selects the named authority.
            return Command.Execute(commandQueue, String.Format("PROJECT_KEY_REGISTRY(3, \"{0}\")", encryptionAuthority), context);
        }
    }
}
