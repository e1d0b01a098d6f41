using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class XmlContentModelTests
    {
        // a small model of the kind the plug-ins build on XmlContentModel: a root with two values
        class MachineModel : XmlContentModel<MachineModel>
        {
            public RootEntry Root { get; }
            public MachineModel() { Root = new RootEntry(this); }

            public override bool HasUnknownContent() => Root.HasUnknownContent();
            public override bool HasUnknownContentInside() => Root.HasUnknownContentInside();

            protected override void ResetContents()
            {
                base.ResetContents();
                Root.SetRawXML(null);
            }
            protected override void ParseContents(XDocument rawXML)
            {
                base.ParseContents(rawXML);
                Root.SetRawXML(rawXML.Root);
            }

            public class RootEntry : EntryBase
            {
                public ValueEntry<RootEntry> Name { get; }
                public IntValueEntry<RootEntry> Axes { get; }
                public DriveList Drives { get; }
                public RootEntry(MachineModel model) : base(model, null, null, "Machine")
                {
                    Name = new ValueEntry<RootEntry>(this, null, "Name");
                    Axes = new IntValueEntry<RootEntry>(this, Name, "Axes");
                    Drives = new DriveList(this);
                }
                public override bool IsKnownElement(string name) => name == "Name" || name == "Axes" || name == "Drives";
                public override void ValidateContent(List<ICompileCheckEntry> validationProblems) { }
                public override void Remove() { }
            }

            public class DriveList : EntryWithSubEntries<RootEntry, DriveList, Drive, EntryBase>
            {
                public DriveList(RootEntry root) : base(root, root.Axes, "Drives", "Drive", true) { }
                protected override Drive CreateSubEntry() => new Drive(this);
                protected override void AddSubEntryInfoForToolTip(System.Text.StringBuilder sb, Drive drive) => sb.Append(drive.RawXML.Value);
                public void Move(int oldIndex, int newIndex) => MoveSubEntry(oldIndex, newIndex, "Move");
                public override void ValidateContent(List<ICompileCheckEntry> validationProblems) { }
                public override void Remove() { }
            }

            public class Drive : ContainedEntry<DriveList, Drive>
            {
                public Drive(DriveList list) : base(list, null, "Drive", false) { }
                public override void ValidateContent(List<ICompileCheckEntry> validationProblems) { }
                public override void Remove() { }
            }
        }

        [Fact]
        public void AnXmlContentModelIsLoadedEditedAndSaved()
        {
            var model = new MachineModel();
            model.LoadText("<Machine><Name>Press</Name><!-- kept --><Axes>2</Axes><Extra /></Machine>");

            Assert.Equal("Press", model.Root.Name.Value);
            Assert.Equal(2, model.Root.Axes.IntValue);
            Assert.False(model.IsModified);
            Assert.True(model.HasUnknownContent());

            model.Root.Axes.AddComment(" axis count ");
            Assert.True(model.Root.Axes.HasComments);
            Assert.Equal(" kept \r\n axis count ", model.Root.Axes.CommentsAsText);

            // the document Save/SaveText write (their indent setting is a WPF settings class, which Mono cannot load)
            XDocument saved = XDocument.Parse(model.RawXML.ToString());
            Assert.Equal("Press", (string)saved.Root.Element("Name"));
            Assert.Equal(new[] { " kept ", " axis count " }, saved.Root.Nodes().OfType<XComment>().Select(c => c.Value));

            var reloaded = new MachineModel();
            reloaded.LoadText(saved.ToString());
            reloaded.Root.Axes.ClearComments();
            Assert.Empty(reloaded.RawXML.Root.Nodes().OfType<XComment>());
            Assert.Equal(2, reloaded.Root.Axes.IntValue);
        }

        [Fact]
        public void ASaveThatCannotOpenTheFileLeavesTheModelModified()
        {
            var model = new MachineModel();
            model.LoadText("<Machine><Name>Press</Name></Machine>");
            model.SetModified();

            Assert.ThrowsAny<System.IO.IOException>(() => model.Save(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"), "machine.xml")));
            Assert.True(model.IsModified);
        }

        [Fact]
        public void MovingADriveToTheEntryCountPutsItLast()
        {
            var model = new MachineModel();
            model.LoadText("<Machine><Drives><Drive>a</Drive><Drive>b</Drive><Drive>c</Drive></Drives></Machine>");

            model.Root.Drives.Move(0, 3);

            Assert.Equal(new[] { "b", "c", "a" }, model.Root.Drives.Entries.Select(d => d.RawXML.Value));
            Assert.Equal(new[] { "b", "c", "a" }, model.RawXML.Root.Element("Drives").Elements("Drive").Select(d => d.Value));
        }
    }
}
