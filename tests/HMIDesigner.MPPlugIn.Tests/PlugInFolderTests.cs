using System;
using System.IO;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner;
using Jalvador.TECP;
using Jalvador.TGDLib;
using Xunit;

namespace HMIDesigner.MPPlugIn.Tests
{
    /// <summary>
    /// What the designer reads from beside itself and from 001's folder, as it ships: the client
    /// repository (Client) with the desktop client and the client library (TGT). (HMIDesignerPlugInInfo,
    /// ClientUpdates' scan and 029's Snippets hold WPF types and do not load under Mono.)
    /// </summary>
    public class PlugInFolderTests
    {
        // the repository's desktop client, as ClientUpdates' scan takes each client it finds in
        // Client\<platform>: Find(2, 1) gives it to the designer (ClientUpdates.UniplayClientForDesigner)
        [Fact]
        public void TheRepositorysDesktopClientIsTheDesignersClient()
        {
            string folder = Path.GetDirectoryName(typeof(DesignPackage).Assembly.Location);
            var files = Directory.GetFiles(Path.Combine(folder, "Client", "WindowsDesktop"), "HMIClient*.exe");

            var client = new ClientUpdates.Update(Assert.Single(files));

            Assert.Equal("WindowsDesktop", client._id);
            Assert.Equal(1, client._version.Major);
            Assert.Equal(DesignPackage.DefaultCompatibility, client._version);
            Assert.False(client._isScript);
        }

        // the page editor's components: a design's PrivateTGT, from the client library of its
        // compatibility; each component a type that the client or 036 gives (HMIEditor.CreateControlHost
        // resolves it so), with the properties that the library lists (ControlHost.InitMemberHosts)
        [Fact]
        public void TheClientLibraryGivesThePageEditorTheClientsControls()
        {
            var tgt = new PrivateTGT(DesignPackage.DefaultCompatibility);

            Assert.Equal(DesignPackage.DefaultCompatibility, tgt.Compatibility);
            Assert.NotNull(tgt.FindComponent(PrivateTGT.PageClassName));
            Assert.NotNull(tgt.FindComponent(PrivateTGT.ControlDummyClassName));
            // the editor's process holds 036 and the client (036 references it), where the types resolve
            Assert.Equal("HMIClient", LoadedAssembly.GetAssemblyName(typeof(TECPClient)));
            Assert.Equal("HMIComponents", LoadedAssembly.GetAssemblyName(typeof(HMIDesign)));
            foreach (Component component in tgt.ParentTGT.Components)
            {
                Type type = LoadedAssembly.ResolveType(component.AssemblyName, component.TypeName);
                Assert.True(type != null, component.TypeName);
                int offered = 0;
                tgt.ParentTGT.EnumeratePropertiesOf(type, (c, p, d) => { offered++; return true; });
                Assert.Equal(component.Properties.Count, offered);
            }
        }
    }
}
