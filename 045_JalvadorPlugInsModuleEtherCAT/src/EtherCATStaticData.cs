/*
 * Keeps an in-memory cache of EtherCAT vendors, their products and each product's profiles, shaped
 * as a three-level tree of tuples and filled lazily from the controller. Vendors are fetched on
 * the first lookup, or again when the EC_EXTEND checksum changes. A vendor's products and a
 * product's profiles are fetched the first time they are asked for, and user-defined entries are
 * merged over the known ones. Public getters go through the private Get*Info helpers, which call
 * the Fetch*IfNeeded methods; those run controller commands through ExecuteInContext and parse the
 * raw replies. The tree can also be saved to and reloaded from an XML cache file, and Reset
 * empties it so the next lookup queries the controller again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    static internal class EtherCATStaticData
    {
        #region Keys

        /// <summary>
        /// Element and attribute names of the XML cache file written by SaveCachedData and read by
        /// LoadCachedData; renaming one means existing cache files no longer load that value and it
        /// falls back to its default.
        /// </summary>
        private const string _keyRevision = "Revision";
        private const string _keyVendors = "Vendors";
        private const string _keyVendor = "Vendor";
        private const string _keyProduct = "Product";
        private const string _keyProfile = "Profile";

        private const string _keyId = "Id";
        private const string _keyName = "Name";

        private const string _keyNo = "No";
        private const string _keyAxisType = "AxisType";
        private const string _keyProtocol = "Protocol";
        private const string _keyRxPDOs = "RxPDOs";
        private const string _keyTxPDOs = "TxPDOs";
        private const string _keyPDO = "PDO";
        private const string _keyLength = "Length";
        private const string _keyAxisOffset = "AxisOffset";
        private const string _keyType = "Type";

        private const string _keyCOEs = "COEs";
        private const string _keyCOE = "COE";
        private const string _keyIndex = "Index";
        private const string _keySubIndex = "SubIndex";
        private const string _keyData = "Data";
        private const string _keyState = "State";

        private const string _keyIOInfo = "IOInfo";
        private const string _keyNumAxes = "NumAxes";
        private const string _keyNumDigIn = "NumDigIn";
        private const string _keyNumDigOut = "NumDigOut";
        private const string _keyNumAnaIn = "NumAnaIn";
        private const string _keyNumAnaOut = "NumAnaOut";

        /// <summary>
        /// Stored per profile so a reloaded cache still tells user-defined profiles apart from
        /// known ones.
        /// </summary>
        private const string _keyIsUserDefined = "UserDefined";

        /// <summary>
        /// Root attribute holding the checksum that was current when the vendor list was cached, so
        /// a reload can detect a changed EC_EXTEND program.
        /// </summary>
        private const string _keyEcExtendCrc = "EcExtendCrc";
        #endregion

        #region Data

        /// <summary>
        /// Shared empty results returned by GetProducts and GetProfiles when the vendor or product
        /// is not in the cache, so callers never receive null.
        /// </summary>
        static private IEnumerable<NameAndId> _noProducts = Enumerable.Empty<NameAndId>();
        static private IEnumerable<ProfileInfo_t> _noProfiles = Enumerable.Empty<ProfileInfo_t>();

        /// <summary>
        /// Tree of vendor, then that vendor's products, then each product's profiles. An empty
        /// inner list means that level has not been fetched yet, and the Fetch*IfNeeded methods
        /// depend on this. The outer list is locked for vendor-level changes, and each product list
        /// and profile list is locked separately while it is being filled.
        /// </summary>
        static private List<Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>>> s_VendorsProductsAndProfiles =
            new List<Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>>>();

        /// <summary>
        /// Checksum value that was current when the vendor list was last fetched or loaded; 0
        /// stands for none read, and Reset sets it back to 0.
        /// </summary>
        static private int _ec_extend_crc = 0;

        /// <summary>
        /// Indicates that we've already tried to fetch the list of vendors from the controller;
        /// if we fail (say, because of a communications error or some other problem), we
        /// shouldn't retry just to repopulate the UI, since that would slow the user down.  Only
        /// equipment actions (like download, upload, rescan, reset) will cause us to clear this
        /// field and retry again the next time the user wants us to.
        /// </summary>
        static private Boolean s_VendorsFetched = false;

        #endregion

        #region Get api

        /// <summary>
        /// Finds the vendor through GetVendorInfo, so the call may query the controller first;
        /// returns null when no vendor has that Id.
        /// </summary>
        static public NameAndId GetVendor(UInt32 vid, ICommunicationsContext context = null)
        {
            var info = GetVendorInfo(vid, context);
            var vendor = info != null ? info.Item1 : null;
            if (vendor != null)
            {
                return vendor;
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty string when the vendor is unknown.
        /// </summary>
        static public string GetVendorName(UInt32 vid, ICommunicationsContext context = null)
        {
            var vendor = GetVendor(vid, context);
            return vendor != null ? vendor.Name : null;
        }

        /// <summary>
        /// Returns a snapshot copied under the lock, so a caller can enumerate it while another
        /// thread clears and refills the cache.
        /// </summary>
        static public IEnumerable<NameAndId> GetVendors(ICommunicationsContext context = null)
        {
            FetchKnownVendorsIfNeeded(context);

            lock (s_VendorsProductsAndProfiles)
            {
                return s_VendorsProductsAndProfiles.Select(vap => vap.Item1).ToList();
            }
        }

        #region Products

        /// <summary>
        /// Looks up the vendor and then the product, which can trigger both a vendor fetch and a
        /// product fetch; returns null if either is missing.
        /// </summary>
        static public NameAndId GetProduct(UInt32 vid, UInt32 pid, ICommunicationsContext context = null)
        {
            var info = GetProductInfo(vid, pid, context);
            return info != null ? info.Item1 : null;
        }

        /// <summary>
        /// Returns null when the vendor or the product is unknown.
        /// </summary>
        static public string GetProductName(UInt32 vid, UInt32 pid, ICommunicationsContext context = null)
        {
            var product = GetProduct(vid, pid, context);
            return product != null ? product.Name : null;
        }

        /// <summary>
        /// Makes sure the vendor's product list has been fetched, then returns a copy of the
        /// product entries; an unknown vendor yields the shared empty sequence.
        /// </summary>
        static public IEnumerable<NameAndId> GetProducts(UInt32 vid, ICommunicationsContext context = null)
        {
            var vendorInfo = GetVendorInfo(vid, context);
            FetchKnownProductsForVendorIfNeeded(vendorInfo, context);

            if (vendorInfo != null)
            {
                var productsAndProfiles = vendorInfo.Item2;
                var results = productsAndProfiles.Select(vap => vap.Item1).ToList();
                return results;
            }

            return _noProducts;
        }

        #endregion

        /// <summary>
        /// Unlike GetVendors and GetProducts, this returns the cached profile list itself rather
        /// than a copy, so the caller sees later changes to that list.
        /// </summary>
        static public IEnumerable<ProfileInfo_t> GetProfiles(UInt32 vid, UInt32 pid, ICommunicationsContext context = null)
        {
            var productAndProfiles = GetProductInfo(vid, pid, context);

            FetchKnownProfilesIfNeeded(vid, productAndProfiles, context);

            if (productAndProfiles != null)
            {
                var profiles = productAndProfiles.Item2;
                return profiles;
            }

            return _noProfiles;
        }

        #endregion

        #region Get Helpers

        /// <summary>
        /// Refreshes the vendor list if needed, then returns the first entry whose Id matches, or
        /// null.
        /// </summary>
        static private Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>> GetVendorInfo(UInt32 vid, ICommunicationsContext context)
        {
            // Do we have any vendors in the list?  If not, query for them.
            FetchKnownVendorsIfNeeded(context);

            // Looking for the vendor entry that matches. 
            lock (s_VendorsProductsAndProfiles)
            {
                return s_VendorsProductsAndProfiles.FirstOrDefault(vap => vap.Item1.Id == vid);
            }
        }

        /// <summary>
        /// Refetches the vendor list when any of three conditions holds: the cache is empty, it has
        /// not been fetched yet, or a nonzero checksum differs from the stored one. The outer test
        /// runs without the lock and is repeated inside it. When a refetch happens, every product
        /// and profile cached under the old vendors is discarded.
        /// </summary>
        static private void FetchKnownVendorsIfNeeded(ICommunicationsContext context)
        {
            //to check EC_extend crc
            var ec_extend_crc = ReadEcExtendCrc(context);

            // When the plug-in is not supported no controller query is made, and lookups see
            // whatever is already cached, possibly loaded from disk.
            if (EtherCATPlugIn.IsSupported)
            {
                // Do we have any vendors in the list?  If not, query for them.
                //
                // Note that users can sometimes paste text into the database which erases
                // these entries.  So we need to double check that the item isn't missing.
                if (s_VendorsProductsAndProfiles.Count == 0
                 || !s_VendorsFetched
                 || (ec_extend_crc != 0 && _ec_extend_crc != ec_extend_crc))
                {
                    // Example: stored checksum 5 and a read of 7 forces a refetch, while a read of
                    // 0 alone does not, because a zero read is ignored here; the inner check has
                    // no zero guard and only matters once one of the other conditions has already
                    // triggered.
                    ExecuteInContext(context, oc =>
                    {
                        lock (s_VendorsProductsAndProfiles)
                        {
                            // Re-check since we might have been busy and may have more than one thread waiting to do this.
                            if (s_VendorsProductsAndProfiles.Count == 0
                             || !s_VendorsFetched
                             || _ec_extend_crc != ec_extend_crc)
                            {
                                // The flag is set and the list cleared before the controller is
                                // queried, so if the query throws, the cache is left empty and
                                // marked as fetched.
                                s_VendorsFetched = true;
                                // Clearing here also drops every product and profile list, and
                                // those are fetched again lazily.
                                s_VendorsProductsAndProfiles.Clear();
                                _ec_extend_crc = ec_extend_crc;

                                var queue = MPSingletons.CommandQueue;
                                var prog = CancelableOperation.Progress;

                                // The progress message is logged and shown before the command is
                                // sent, so the user sees what the wait is for.
                                prog.LogMessage(Properties.Localizable.StrFetchingKnownEtherCATVendors);

                                IEnumerable<NameAndId> vendorList;
                                using (new SimpleProgressHelper(prog, true, true))
                                {
                                    // On failure the controller's error text is thrown;
                                    // ExecuteInContext catches and logs it, so the caller receives
                                    // empty results instead of an exception.
                                    if (!ExecuteGetKnownVendorsList(queue, out vendorList, oc))
                                    {
                                        throw new ApplicationException(oc.Error.ErrorString);
                                    }
                                }

                                foreach (var v in vendorList)
                                {
                                    // Each vendor starts with an empty product list, which marks
                                    // its products as not yet fetched.
                                    s_VendorsProductsAndProfiles.Add(Tuple.Create(v, new List<Tuple<NameAndId, List<ProfileInfo_t>>>()));
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns the product entry with its profile list, or null when the vendor or the product
        /// Id is not found; it may trigger vendor and product fetches on the way.
        /// </summary>
        static private Tuple<NameAndId, List<ProfileInfo_t>> GetProductInfo(UInt32 vid, UInt32 pid, ICommunicationsContext context)
        {
            var vendorInfo = GetVendorInfo(vid, context);

            FetchKnownProductsForVendorIfNeeded(vendorInfo, context);

            var productsAndProfiles = vendorInfo != null ? vendorInfo.Item2 : null;

            if (productsAndProfiles != null)
            {
                return productsAndProfiles.FirstOrDefault(p => p.Item1.Id == pid);
            }

            return null;
        }

        /// <summary>
        /// Fills one vendor's product list if it is still empty, from the new-format product query
        /// plus user-defined products, or from the old raw-config format. Nothing happens for a
        /// null vendor entry or when the plug-in is unsupported.
        /// </summary>
        static private void FetchKnownProductsForVendorIfNeeded(Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>> vendorAndProducts,
                                                                ICommunicationsContext context)
        {
            var productsList = vendorAndProducts == null ? null : vendorAndProducts.Item2;

            if (EtherCATPlugIn.IsSupported)
            {
                if (productsList != null
                 && productsList.Count == 0)
                {
                    ExecuteInContext(context, oc =>
                    {
                        // The lock is on this vendor's own product list, so fetches for different
                        // vendors do not wait for each other; the emptiness test is repeated
                        // inside it.
                        lock (productsList)
                        {
                            // Re-check since we might have been busy and may have more than one thread waiting to do this.
                            if (productsList.Count == 0)
                            {
                                var queue = MPSingletons.CommandQueue;
                                var prog = CancelableOperation.Progress;

                                var vendor = vendorAndProducts.Item1;
                                var vid = vendor.Id;
                                prog.LogMessage(String.Format(Properties.Localizable.StrFetchingKnownEtherCATProductsFor_0_, vendor.Name));

                                IEnumerable<NameAndId> productList;
                                using (new SimpleProgressHelper(prog, true, true))
                                {
                                    // Attempt to fetch products using new function if supported
                                    if (EtherCATPlugIn.IsUsingNewFormat)
                                    {
                                        // A failed known-products query is fatal for this fetch,
                                        // and ExecuteInContext logs the exception.
                                        if (!ExecuteGetKnownProductsList(queue, vid, out productList, oc))
                                        {
                                            throw new ApplicationException(oc.Error.ErrorString);
                                        }

                                        // NB! Skip the first entry since it's repeated entry of vendor Id/Name
                                        productList = productList.Skip(1);

                                        // If we need to add the use defined products then do so now,
                                        // adding them to the end.
                                        IEnumerable<NameAndId> productListUD = null;
                                        // A failed user-defined query is not fatal: the known
                                        // product list is kept as it is.
                                        if (ExecuteGetUserDefinedProductsList(queue, vid, out productListUD, oc)
                                         && productListUD != null)
                                        {
                                            if (productList != null)
                                            {
                                                // Example: known Ids {10, 11} and user-defined {11,
                                                // 12} give {10, 11, 12}, and Id 11 keeps its known
                                                // entry. Clashes are checked against the known list
                                                // only.
                                                var newProductList = productList.ToList();
                                                foreach (var up in productListUD)
                                                {
                                                    // It's possible for the same product ID to be defined in two ways
                                                    // I.e. in both the Known citoNetProducts.dat file AND the user defined.cfg file
                                                    // If they do clash then don't add a new one.
                                                    if (productList.FirstOrDefault(pr => pr.Id == up.Id) == null)
                                                    {
                                                        newProductList.Add(up);
                                                    }
                                                }
                                                productList = newProductList;
                                            }
                                            else
                                            {
                                                // With no known list, the user-defined products are
                                                // used on their own.
                                                productList = productListUD;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise fall back to original function
                                        string[] rawData;
                                        // The old format has no dedicated product query, so the
                                        // full raw configuration for this vendor is requested and
                                        // parsed.
                                        if (!ExecuteGetRawSlaveConfig(queue, Functions.EtherCATAll, vid, 0, out rawData, oc))
                                        {
                                            throw new ApplicationException(oc.Error.ErrorString);
                                        }

                                        var profiles = new List<ProfileInfo_t>();
                                        var vidsAndProductsList = new List<Tuple<NameAndId, List<NameAndId>>>();
                                        // The parser fills both lists; only this vendor's products
                                        // are used, and the parsed profiles are discarded here
                                        // because profiles are fetched per product later.
                                        ParseRawDataOld(rawData, false, profiles, vidsAndProductsList);

                                        var vapsInfo = vidsAndProductsList.FirstOrDefault(vap_ => vap_.Item1.Id == vid);
                                        productList = vapsInfo != null ? vapsInfo.Item2 : null;
                                    }
                                }

                                // When nothing was found for the vendor, the list stays empty, so
                                // the next lookup tries the fetch again.
                                if (productList != null)
                                {
                                    foreach (var product in productList)
                                    {
                                        // Each product starts with an empty profile list, which
                                        // marks its profiles as not yet fetched.
                                        productsList.Add(Tuple.Create(product, new List<ProfileInfo_t>()));
                                    }
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Reads the EC_EXTEND program checksum from the controller. It returns 0 when there is no
        /// controller, no remote state named EC_EXTEND, a failed checksum command, or a value that
        /// does not parse as an int. It runs on every vendor lookup, so each lookup can issue a
        /// controller command when that state exists.
        /// </summary>
        static int ReadEcExtendCrc(ICommunicationsContext context)
        { 
            int crc = 0;
           
            ExecuteInContext(context, oc =>
            {
                var controller = MPSingletons.Controller;
                // The checksum is only requested when the controller lists an EC_EXTEND remote
                // state; otherwise 0 is reported.
                var rs = controller == null ? null : controller.RemoteStates.FirstOrDefault(state => state.ItemName == "EC_EXTEND");
                if (rs == null)
                {
                    crc = 0;
                    return;
                }
                string value = string.Empty;
                if (EDPROG.ExecuteGetProgramChecksum(MPSingletons.CommandQueue, "EC_EXTEND", out value, oc))
                {
                    try
                    {
                        // The checksum arrives as text, for example "1234", which parses to 1234;
                        // a parse failure is added to the context's errors and crc stays 0.
                        crc = int.Parse(value);
                    }
                    catch (Exception e)
                    {
                        oc.Error.Add(new ErrorContext.MinoLinError(e.Message));
                    }
                }
            });
      
            // crc is assigned inside the delegate; if the delegate has not run by the time this
            // line executes, 0 is returned.
            return crc;
        }

        /// <summary>
        /// Fills one product's profile list if it is still empty. It first reads the config, PDO
        /// and CoE data, then the user-defined versions of the same three, and merges the
        /// user-defined profiles over the known ones.
        /// </summary>
        static private void FetchKnownProfilesIfNeeded(UInt32 vid, Tuple<NameAndId, List<ProfileInfo_t>> productAndProfiles, ICommunicationsContext context)
        {
            var profilesList = productAndProfiles == null ? null : productAndProfiles.Item2;

            if (EtherCATPlugIn.IsSupported)
            {
                if (profilesList != null
                 && profilesList.Count == 0)
                {
                    ExecuteInContext(context, oc =>
                    {
                        // The lock is per product's profile list, and the emptiness test is
                        // repeated inside it.
                        lock (profilesList)
                        {
                            // Re-check since we might have been busy and may have more than one thread waiting to do this.
                            if (profilesList.Count == 0)
                            {
                                var queue = MPSingletons.CommandQueue;
                                var prog = CancelableOperation.Progress;
                                var product = productAndProfiles.Item1;

                                prog.LogMessage(String.Format(Properties.Localizable.StrFetchingKnownEtherCATProfilesFor_0_,
                                                              product.Name));

                                string[] rawData, rawData_PDO, rawData_CoE;
                                using (new SimpleProgressHelper(prog, true, true))
                                {
                                    // Only the config request switches to the options variant when
                                    // axis offsets are supported; the PDO and CoE requests always
                                    // use the plain call.
                                    if (EtherCATPlugIn.HasAxisOffset)
                                    {
                                        if (!ExecuteGetRawSlaveConfigWithOptions(queue, Functions.EtherCATConfig, vid, product.Id, 0, -1, 1, out rawData, oc))
                                        {
                                            throw new ApplicationException(oc.Error.ErrorString);
                                        }
                                    }
                                    else
                                    {
                                        if (!ExecuteGetRawSlaveConfig(queue, Functions.EtherCATConfig, vid, product.Id, out rawData, oc))
                                        {
                                            throw new ApplicationException(oc.Error.ErrorString);
                                        }
                                    }

                                    // Any failed read in this first block aborts the fetch before
                                    // parsing, so the list stays empty and the next lookup
                                    // retries.
                                    if (!ExecuteGetRawSlaveConfig(queue, Functions.EtherCATPDO, vid, product.Id, out rawData_PDO, oc))
                                    {
                                        throw new ApplicationException(oc.Error.ErrorString);
                                    }

                                    if (!ExecuteGetRawSlaveConfig(queue, Functions.EtherCATCoE, vid, product.Id, out rawData_CoE, oc))
                                    {
                                        throw new ApplicationException(oc.Error.ErrorString);
                                    }
                                }

                                // Parse raw data based on whether the device is using the new raw data format
                                if (EtherCATPlugIn.IsUsingNewFormat)
                                {
                                    // All three replies are parsed into the same list in this
                                    // order, config then PDO then CoE, with false marking the
                                    // profiles as not user-defined.
                                    ParseRawDataNew(rawData, profilesList, false, EtherCATPlugIn.HasAxisOffset);
                                    ParseRawDataNew(rawData_PDO, profilesList, false, EtherCATPlugIn.HasAxisOffset);
                                    ParseRawDataNew(rawData_CoE, profilesList, false, EtherCATPlugIn.HasAxisOffset);
                                }
                                else
                                {
                                    ParseRawDataOld(rawData, false, profilesList);
                                    ParseRawDataOld(rawData_PDO, false, profilesList);
                                    ParseRawDataOld(rawData_CoE, false, profilesList);
                                }

                                // If the module had any user defined profiles, they
                                // will be located at the end of profilesList.  We need
                                // to merge those in, overwriting existing profile entries
                                // for the same ProfileNo.
                                var profilesUD = new List<ProfileInfo_t>();
                                using (new SimpleProgressHelper(prog, true, true))
                                {
                                    // If a user-defined read fails, the known profiles already
                                    // parsed stay in the list and the merge below is skipped;
                                    // because the list is then no longer empty, they are not
                                    // fetched again until the cache is cleared.
                                    if (EtherCATPlugIn.HasAxisOffset)
                                    {
                                        if (!ExecuteGetRawSlaveConfigWithOptions(queue, Functions.EtherCATConfigUD, vid, product.Id, 0, -1, 1, out rawData, oc))
                                        {
                                            throw new ApplicationException(oc.Error.ErrorString);
                                        }
                                    }
                                    else
                                    {
                                        if (!ExecuteGetRawSlaveConfig(queue, Functions.EtherCATConfigUD, vid, product.Id, out rawData, oc))
                                        {
                                            throw new ApplicationException(oc.Error.ErrorString);
                                        }
                                    }

                                    if (!ExecuteGetRawSlaveConfig(queue, Functions.EtherCATPDOUD, vid, product.Id, out rawData_PDO, oc))
                                    {
                                        throw new ApplicationException(oc.Error.ErrorString);
                                    }

                                    if (!ExecuteGetRawSlaveConfig(queue, Functions.EtherCATCoEUD, vid, product.Id, out rawData_CoE, oc))
                                    {
                                        throw new ApplicationException(oc.Error.ErrorString);
                                    }
                                }

                                // Parse raw data based on whether the device is using the new raw data format

                                if (EtherCATPlugIn.IsUsingNewFormat)
                                {
                                    // The user-defined profiles are parsed into a separate list
                                    // with true, so they can be merged afterwards instead of being
                                    // appended blindly.
                                    ParseRawDataNew(rawData, profilesUD, true, EtherCATPlugIn.HasAxisOffset);
                                    ParseRawDataNew(rawData_PDO, profilesUD, true, EtherCATPlugIn.HasAxisOffset);
                                    ParseRawDataNew(rawData_CoE, profilesUD, true, EtherCATPlugIn.HasAxisOffset);
                                }
                                else
                                {
                                    ParseRawDataOld(rawData, true, profilesUD);
                                    ParseRawDataOld(rawData_PDO, true, profilesUD);
                                    ParseRawDataOld(rawData_CoE, true, profilesUD);
                                }

                                // Example: known profiles numbered 1 and 2 plus a user-defined
                                // number 2 for the same axis type give profile 1 followed by the
                                // user-defined 2; the replaced known entry is removed.
                                foreach (var userDefinedProfile in profilesUD)
                                {
                                    // A match needs the same vendor, product, profile number and
                                    // axis type; null is passed as the last argument of Match.
                                    var existing = profilesList.FirstOrDefault(p => p.Match(vid, product.Id, userDefinedProfile.ProfileNo, userDefinedProfile.AxisType, null));
                                    if (existing != null)
                                    {
                                        profilesList.Remove(existing);
                                    }
                                    profilesList.Add(userDefinedProfile);
                                }
                            }
                        }
                    });
                }
            }
        }

        #endregion

        #region Parsers

        /// <summary>
        /// Runs the action directly on the caller's context when one is given; otherwise it goes
        /// through CancelableOperation.ExecuteInThread with a new SimpleCommunicationsContext. Any
        /// exception that reaches this method is logged and not rethrown, so the fetch methods end
        /// quietly with whatever the cache holds.
        /// </summary>
        static private void ExecuteInContext(ICommunicationsContext context, Action<ICommunicationsContext> action)
        {
            try
            {
                if (context != null)
                {
                    action(context);
                }
                else
                {
                    CancelableOperation.ExecuteInThread(action, new SimpleCommunicationsContext());
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Rebuilds the tree from the XML cache file when caching of static controller data is
        /// enabled. The cache is cleared first, so a missing or invalid file leaves it empty. Any
        /// read error is ignored, and vendors and products added before the error stay in the
        /// cache.
        /// </summary>
        static public void LoadCachedData()
        {
            if (SharedLib_SettingsProxy.Default.CacheStaticControllerData)
            {
                var vps = s_VendorsProductsAndProfiles;
                lock (vps)
                {
                    vps.Clear();

                    var fileName = CacheFileHelper.GetCacheFileName("ecat_vppl");
                    try
                    {
                        XElement xeVendors = XElement.Load(fileName);

                        // The file is only used when its root is a Vendors element whose Revision
                        // equals the same constant that SaveCachedData writes; otherwise nothing
                        // is loaded.
                        if (xeVendors.Name == _keyVendors
                        &&  xeVendors.GetAttributeValueOrDefault(_keyRevision, 0) == 32376)  // Hard coded to support both variants of versioning system
                        {
                            // Restoring the saved checksum means a later read of the same value
                            // does not by itself force a refetch.
                            _ec_extend_crc = xeVendors.GetAttributeValueOrDefault(_keyEcExtendCrc, 0);

                            var xeVendorList = xeVendors.Elements(_keyVendor);
                            foreach (var xeVendor in xeVendorList)
                            {
                                var vendorId = xeVendor.GetAttributeValueOrDefault<UInt32>(_keyId, 0);
                                var vendorName = xeVendor.GetAttributeValueOrDefault(_keyName, String.Empty);
                                var vendor = new NameAndId(vendorId, vendorName);

                                var productsAndProfiles = new List<Tuple<NameAndId, List<ProfileInfo_t>>>();
                                // The vendor is added before its products are read, so a failure
                                // partway through leaves a partial vendor entry in the cache.
                                vps.Add(Tuple.Create(vendor, productsAndProfiles));

                                var xeProductsList = xeVendor.Elements(_keyProduct);
                                foreach (var xeProduct in xeProductsList)
                                {
                                    var productId = xeProduct.GetAttributeValueOrDefault<UInt32>(_keyId, 0);
                                    var productName = xeProduct.GetAttributeValueOrDefault(_keyName, String.Empty);

                                    var product = new NameAndId(productId, productName);
                                    var profiles = new List<ProfileInfo_t>();
                                    productsAndProfiles.Add(Tuple.Create(product, profiles));

                                    var xeProfilesList = xeProduct.Elements(_keyProfile);
                                    foreach (var xeProfile in xeProfilesList)
                                    {
                                        // Missing attributes fall back to profile number -1,
                                        // protocol CoE, axis type 0 and not user-defined.
                                        var profileNo = xeProfile.GetAttributeValueOrDefault(_keyNo, -1);
                                        var protocol = xeProfile.GetAttributeValueOrDefault(_keyProtocol, Protocol_e.CoE);
                                        // Axis types are saved as one comma-joined attribute and
                                        // read back into an array with TryReadIntegers.
                                        var axesTypes = xeProfile.GetAttributeValueOrDefault(_keyAxisType, "0")
                                                                 .TryReadIntegers()
                                                                 .Select(at => (UInt32)at)
                                                                 .ToArray();
                                        var isUserDefined = xeProfile.GetAttributeValueOrDefault(_keyIsUserDefined, false);

                                        var profile = new ProfileInfo_t(vendorId,
                                                                        productId,
                                                                        protocol,
                                                                        axesTypes,
                                                                        profileNo,
                                                                        isUserDefined);

                                        // A missing RxPDOs, TxPDOs, COEs or IOInfo section leaves
                                        // the matching part of the profile at whatever
                                        // ProfileInfo_t's constructor sets.
                                        var xeProfileRxPDOs = xeProfile.Element(_keyRxPDOs);
                                        if (xeProfileRxPDOs != null)
                                        {
                                            profile.RxPDOEntries.AddRange(xeProfileRxPDOs.Elements(_keyPDO).Select(xePDO => Xml2PDO(xePDO)));
                                        }

                                        var xeProfileTxPDOs = xeProfile.Element(_keyTxPDOs);
                                        if (xeProfileTxPDOs != null)
                                        {
                                            profile.TxPDOEntries.AddRange(xeProfileTxPDOs.Elements(_keyPDO).Select(xePDO => Xml2PDO(xePDO)));
                                        }

                                        var xeProfileCOEs = xeProfile.Element(_keyCOEs);
                                        if (xeProfileCOEs != null)
                                        {
                                            profile.CoEEntries.AddRange(xeProfileCOEs.Elements(_keyCOE).Select(xeCoE => Xml2CoE(xeCoE)));
                                        }

                                        var xeProfileIOInfo = xeProfile.Element(_keyIOInfo);
                                        if (xeProfileIOInfo != null)
                                        {
                                            // Each missing count attribute defaults to 0.
                                            profile.IOInfo = new IOInfo_t()
                                            {
                                                NumAxes = xeProfileIOInfo.GetAttributeValueOrDefault(_keyNumAxes, (UInt32)0),
                                                NumDigIn = xeProfileIOInfo.GetAttributeValueOrDefault(_keyNumDigIn, (UInt32)0),
                                                NumDigOut = xeProfileIOInfo.GetAttributeValueOrDefault(_keyNumDigOut, (UInt32)0),
                                                NumAnaIn = xeProfileIOInfo.GetAttributeValueOrDefault(_keyNumAnaIn, (UInt32)0),
                                                NumAnaOut = xeProfileIOInfo.GetAttributeValueOrDefault(_keyNumAnaOut, (UInt32)0),
                                            };
                                        }

                                        profiles.Add(profile);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // failed to read from disk, just ignore
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole tree to the cache file when caching is enabled. Vendors are ordered by
        /// Id, products by Id within a vendor, and profiles keep their list order. Write errors are
        /// ignored.
        /// </summary>
        static public void SaveCachedData()
        {
            if (SharedLib_SettingsProxy.Default.CacheStaticControllerData)
            {
                var vps = s_VendorsProductsAndProfiles;
                lock (vps)
                {
                    // The whole XML tree is built under the lock, so it reflects a single state of
                    // the cache even while other threads refresh it.
                    XElement xeVendors = new XElement(_keyVendors,
                                                      from vendorAndProducts in vps
                                                      let vendor = vendorAndProducts.Item1
                                                      let vid = vendor.Id
                                                      let vendorName = vendor.Name
                                                      let vendorProducts = vendorAndProducts.Item2
                                                      orderby vid
                                                      select new XElement(_keyVendor,
                                                                          new XAttribute(_keyId, vid),
                                                                          new XAttribute(_keyName, vendorName),
                                                                          from productProfiles in vendorProducts
                                                                          let product = productProfiles.Item1
                                                                          let profiles = productProfiles.Item2
                                                                          let pid = product.Id
                                                                          let productName = product.Name
                                                                          orderby pid
                                                                          select new XElement(_keyProduct,
                                                                                              new XAttribute(_keyId, pid),
                                                                                              new XAttribute(_keyName, productName),
                                                                                              profiles.Select(profile => new XElement(_keyProfile,
                                                                                                                                      new XAttribute(_keyIsUserDefined, profile.IsUserDefined),
                                                                                                                                      new XAttribute(_keyNo, profile.ProfileNo),
                                                                                                                                      new XAttribute(_keyAxisType, profile.AxisType.Format(",")),
                                                                                                                                      new XAttribute(_keyProtocol, profile.Protocol),
                                                                                                                                      new XElement(_keyRxPDOs,
                                                                                                                                                   profile.RxPDOEntries.Select(pdo => PDO2Xml(pdo))),
                                                                                                                                      new XElement(_keyTxPDOs,
                                                                                                                                                   profile.TxPDOEntries.Select(pdo => PDO2Xml(pdo))),
                                                                                                                                      new XElement(_keyCOEs,
                                                                                                                                                   profile.CoEEntries.Select(coe => CoE2Xml(coe))),
                                                                                                                                      new XElement(_keyIOInfo,
                                                                                                                                                   new XAttribute(_keyNumAxes, profile.IOInfo.NumAxes),
                                                                                                                                                   new XAttribute(_keyNumDigIn, profile.IOInfo.NumDigIn),
                                                                                                                                                   new XAttribute(_keyNumDigOut, profile.IOInfo.NumDigOut),
                                                                                                                                                   new XAttribute(_keyNumAnaIn, profile.IOInfo.NumAnaIn),
                                                                                                                                                   new XAttribute(_keyNumAnaOut, profile.IOInfo.NumAnaOut)))))));
                    // Revision and checksum are added last, as root attributes; LoadCachedData
                    // requires this same Revision value.
                    xeVendors.Add(new XAttribute(_keyRevision, 32376));
                    xeVendors.Add(new XAttribute(_keyEcExtendCrc, _ec_extend_crc));

                    try
                    {
                        // The same cache file name is used by LoadCachedData.
                        xeVendors.Save(CacheFileHelper.GetCacheFileName("ecat_vppl"));
                    }
                    catch (Exception)
                    {
                        // failed to save disk, just ignore
                    }
                }
            }
        }

        /// <summary>
        /// Writes all five CoE fields as attributes; Xml2CoE reads them back by the same names.
        /// </summary>
        static private XElement CoE2Xml(CoEEntry_t coe)
        {
            return new XElement(_keyCOE,
                                new XAttribute(_keyIndex, coe.Index),
                                new XAttribute(_keySubIndex, coe.SubIndex),
                                new XAttribute(_keyLength, coe.Length),
                                new XAttribute(_keyData, coe.Data),
                                new XAttribute(_keyState, coe.State));
        }

        /// <summary>
        /// Any missing attribute becomes 0.
        /// </summary>
        static private CoEEntry_t Xml2CoE(XElement xeCoE)
        {
            var index = xeCoE.GetAttributeValueOrDefault(_keyIndex, 0u);
            var subIndex = xeCoE.GetAttributeValueOrDefault(_keySubIndex, 0u);
            var length = xeCoE.GetAttributeValueOrDefault(_keyLength, 0u);
            var data = xeCoE.GetAttributeValueOrDefault(_keyData, 0u);
            var state = xeCoE.GetAttributeValueOrDefault(_keyState, 0u);

            return new CoEEntry_t(index, subIndex, length, data, state);
        }

        /// <summary>
        /// Counterpart of PDO2Xml. The number is read from No with a default of -1, the type
        /// defaults to (PDOType_e)(-1), length and axis offset default to 0, and the element text
        /// becomes the description.
        /// </summary>
        static private PDOEntry_t Xml2PDO(XElement xePDO)
        {
            var no = xePDO.GetAttributeValueOrDefault(_keyNo, -1);
            var type = xePDO.GetAttributeValueOrDefault<PDOType_e>(_keyType, (PDOType_e)(-1));
            var length = xePDO.GetAttributeValueOrDefault(_keyLength, 0);
            var axisOffset = xePDO.GetAttributeValueOrDefault(_keyAxisOffset, 0);

            return new PDOEntry_t(no, type, xePDO.Value, length, axisOffset);
        }

        /// <summary>
        /// The PDO's Index is stored under the No attribute, and its Description is stored as the
        /// element text rather than as an attribute.
        /// </summary>
        static private XElement PDO2Xml(PDOEntry_t pdo)
        {
            return new XElement(_keyPDO,
                                new XAttribute(_keyNo, pdo.Index),
                                new XAttribute(_keyLength, pdo.Length),
                                new XAttribute(_keyType, pdo.Type),
                                new XAttribute(_keyAxisOffset, pdo.AxisOffset),
                                pdo.Description);
        }

        #endregion

        /// <summary>
        /// Empties the cache under the lock and clears the fetched flag and the stored checksum, so
        /// the next lookup queries the controller again.
        /// </summary>
        public static void Reset()
        {
            lock (s_VendorsProductsAndProfiles)
            {
                s_VendorsFetched = false;
                s_VendorsProductsAndProfiles.Clear();
                _ec_extend_crc = 0;
            }
        }
    }
}
