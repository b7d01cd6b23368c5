/*
 * Checks ServiceUndo as the active undo stack that DataModelItem.SetProperty records changes into:
 * which property changes become undo steps, grouping several changes into one step, undo and redo
 * order, the limit on kept steps, and that a new change discards redo steps. The static active
 * stack is reset in finally so other tests record nothing.
 */
using Agilent.CommandExpert.Common.Services;
using Agilent.CommandExpert.DataModel;
using Xunit;

namespace Tests.Common
{
    public class ServiceUndoTests
    {
        class Item : DataModelItem
        {
            string _name, _meta;
            int _count;
            public string Name { get { return _name; } set { SetProperty(ref _name, value, "Name"); } }
            /// <summary>
            /// Changes to this [Metadata] property and to Count through Bump are not recorded; of
            /// the three changes that follow only the Name change becomes a step.
            /// </summary>
            [Metadata]
            public string Meta { get { return _meta; } set { SetProperty(ref _meta, value, "Meta"); } }
            public int Count { get { return _count; } }
            public void Bump() { SetProperty(ref _count, _count + 1, "Count"); }
        }

        [Fact]
        public void ChangesAreUndoneAndRedoneWithGroupsAsOneStep()
        {
            var undo = new ServiceUndo();
            ServiceUndo.ActiveUndoStack = undo;
            try
            {
                var item = new Item();
                item.Name = "a";
                item.Meta = "m";
                item.Bump();
                Assert.Equal(1, undo.UndoCount);
                // Both changes made between StartUndoGroup and EndUndoGroup undo as one step, back
                // to "a".
                undo.StartUndoGroup();
                item.Name = "b";
                item.Name = "c";
                undo.EndUndoGroup();
                Assert.Equal(2, undo.UndoCount);

                undo.Undo();
                Assert.Equal("a", item.Name);
                undo.Undo();
                Assert.Null(item.Name);
                Assert.Equal(2, undo.RedoCount);
                undo.Redo();
                undo.Redo();
                Assert.Equal("c", item.Name);
                Assert.Equal(2, undo.UndoCount);
                Assert.Equal(0, undo.RedoCount);

                undo.ClearUndoStack();
                // Only the last 20 of 25 changes are kept: steps for n5 to n24 remain, so undoing
                // all of them leaves n4, the value before n5.
                for (int i = 0; i < 25; i++)
                    item.Name = "n" + i;
                Assert.Equal(20, undo.UndoCount);
                while (undo.UndoCount > 0)
                    undo.Undo();
                Assert.Equal("n4", item.Name);
                // A new change drops the redo steps, so the following Redo leaves "new" in place.
                item.Name = "new";
                undo.Redo();
                Assert.Equal("new", item.Name);
                Assert.Equal(0, undo.RedoCount);
            }
            finally
            {
                ServiceUndo.ActiveUndoStack = null;
            }
        }
    }
}
