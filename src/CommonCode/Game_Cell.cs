/*
 * Game_Cell keeps a per-instance list of message receivers and a table of named Action<object>
 * handlers, and creates each one only when it is first needed. connect and depart link or unlink
 * two cells in both directions. notify walks the list and calls onMsg on each receiver, which
 * subclasses override to react. The indexer reads handlers by name, and on set it combines a new
 * delegate with any already stored under that name.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CommonCode
{
	/// <summary>
	/// 事件消息派发.这是一个抽象类
	/// </summary>
	public abstract class Game_Cell : UnityEngine.MonoBehaviour, IMessageReceiver
	{
		public object obj;
		/// <summary>
		/// 消息接收者链表
		/// 这种方法,只带来一层foreach,不会带来内存bug,可以算简单高效
		/// </summary>
		LinkedList<IMessageReceiver> cells;

		/// <summary>
		/// 事件表,key为事件名称
		/// </summary>
		Dictionary<string, System.Action<object>> events;

		/// <summary>
		/// Each cell is added to the other's list, and addCell skips duplicates, so connecting the
		/// same pair twice leaves one link each way.
		/// </summary>
		public static void connect(Game_Cell A, Game_Cell B)
		{
			A.addCell(B);
			B.addCell(A);
		}

		public static void depart(Game_Cell A, Game_Cell B)
		{
			A.removeCell(B);
			B.removeCell(A);
		}
		void binCellsOnIdle()
		{
			if (cells == null) {
				cells = new LinkedList<IMessageReceiver> ();
			}
		}

		public void addCell(IMessageReceiver c)
		{
			binCellsOnIdle ();
			if (cells.Contains (c))
				return;
			cells.AddLast (c);
		}

		public void removeCell(IMessageReceiver c)
		{
			if (cells == null) {
				return;
			}
			cells.Remove (c);
		}

		/// <summary>
		/// 向所有Game_Cells广播消息
		/// </summary>
		/// <param name="msg">消息</param>
		public void notify(string msg, object param = null)
		{
			if (cells == null)
				return;
			if (cells.Count == 0) {
				return;
			}
			var node = cells.First;
			while (node != null) {
				var cell = node.Value;
				// The next node is taken before onMsg runs, so a receiver can remove itself during
				// the broadcast without breaking the walk.
				node = node.Next;
				cell.onMsg (msg, param);

			}
		}

		/// <summary>
		/// 接收消息
		/// </summary>
		/// <param name="msg"></param>
		public virtual void onMsg(string msg, object param = null)
		{
			
		}

		/// <summary>
		/// 清除事件,如果id为空,则清除所有
		/// </summary>
		/// <param name="id"></param>
		public void clearEvts(string id = null)
		{
			if (events == null) {
				return;
			}
			if (UnityExtensions.IsEmpty(id)) {
				events.Clear ();
				return;
			}
			events.Remove (id);
		}

		/// <summary>
		/// 索引器
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		[IndexerName("TheItem")]
		public System.Action<object> this[string name]
		{
			get{
				if (events == null) {
					events = new Dictionary<string, System.Action<object>> (16);
					// The first read creates the table and returns null, since no handler can
					// exist yet.
					return null;
				}
				System.Action<object> _result;
				events.TryGetValue (name, out _result);
				return _result;
			}
			set{
				if (events == null) {
					events = new Dictionary<string, System.Action<object>> (16);
				}
				System.Action<object> _result;
				events.TryGetValue (name, out _result);
				if (_result == null) {
					events [name] = value;
				} else {
					// Setting a name again does not replace its handler but chains a new one onto
					// it, so both run; clearEvts is the way to drop them.
					events [name] = _result + value;
				}
			}
		}
	}

}
