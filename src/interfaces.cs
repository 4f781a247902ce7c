public interface IMessageReceiver
{
	/// <summary>
	/// para defaults to null, so implementations must handle calls that pass only msg.
	/// </summary>
	void onMsg(string msg, object para = null);
}
public interface IIndexed
{
	int GetIndex();
}
public interface IPoolable
{
	void ResetTable();
	void ReloadFromFile();
}
/// <summary>
/// Marks the types that CommandRouter can create by name (through a static non-public "create").
/// </summary>
public interface IBehaviour
{
}
public interface IActivatable : IBehaviour
{
	void LogProductCustomBRun();
}
public interface IStatefulUnit
{
	void OnEnterState();
	void OnExitState();
}
public interface IEventEmitter : IBehaviour
{
	/// <summary>
	/// A call with no arguments gives an empty paras array, not null.
	/// </summary>
	void Emit(params object[] paras);
	void Reset();
}
