/*
 * Builds the view for a program element model by double dispatch: CreateView makes a new factory
 * bound to a network view and lets the element call the matching Visit method. Most views get a
 * string id from a static counter shared by all factories. Comment and jump views are built
 * without an id, and networks yield no view.
 */
using System;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    internal class ViewFactory : IElementVisitor<View>
    {
        private NetworkView _networkTopologyView;
        /// <summary>
        /// Never reset here, so ids keep rising across factories and networks.
        /// </summary>
        internal static int number = 0;

        public ViewFactory(NetworkView networkTopologyView)
        {
            _networkTopologyView = networkTopologyView;
        }

        public View VisitBlock(Block block)
        {
            return new BlockView(block, _networkTopologyView, IDGenerator());
            
        }

        public View VisitCoil(Coil coil)
        {
            return new CoilView(coil, _networkTopologyView, IDGenerator());
        }

        public View VisitComment(Comment comment)
        {
            return new CommentView(comment, _networkTopologyView);
        }

        public View VisitContact(Contact contact)
        {
            return new ContactView(contact, _networkTopologyView, IDGenerator());
        }

        public View VisitData(Data data)
        {
            return new DataView(data, _networkTopologyView, IDGenerator());
        }

        public View VisitJump(Jump jump)
        {
            return new JumpView(jump, _networkTopologyView);
        }

        public View VisitLine(Line line)
        {
            return new LineView(line, _networkTopologyView, IDGenerator());
        }

        public View VisitBranch(Branch line)
        {
            return new BranchView(line, _networkTopologyView, IDGenerator());
        }
        
        public View VisitNetwork(Network network)
        {
            // Callers must expect null for a network element.
            return null;
        }

        public View VisitRail(Rail rail)
        {
            return new RailView(rail, _networkTopologyView, IDGenerator());
        }

        public static View CreateView(ProgramElement programElement, NetworkView networkTopology)
        {
            ViewFactory factory = new ViewFactory(networkTopology);
            return programElement.AcceptVisitor(factory);
        }

        /// <summary>
        /// Increments before formatting, so the first id is "1", and a counter of 4 yields "5".
        /// </summary>
        private static String IDGenerator() 
        {
            number++;
            return number.ToString();
        }
    }
}
