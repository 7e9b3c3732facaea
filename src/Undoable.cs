/*
 * Host callbacks that an ItemList given through SetUndoable calls around line edits.
 */
namespace MiriLia {
	public interface Undoable {
		void StoreUndo();
		void UpdateModificationCount();
	}
}
