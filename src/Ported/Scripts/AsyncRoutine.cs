using System.Collections;

/// <summary>
/// Runs a coroutine and keeps the last value of type T that it yields as its result.
/// </summary>
public class AsyncRoutine<T> : IAsyncRoutine<T>
{
	private readonly IEnumerator _routine;

	public AsyncRoutine(IEnumerator routine)
	{
		_routine = routine;
	}

	public T Value { get; private set; }

	public object Current
	{
		get { return _routine.Current; }
	}

	public bool MoveNext()
	{
		if (!_routine.MoveNext())
		{
			return false;
		}
		if (_routine.Current is T)
		{
			Value = (T)_routine.Current;
		}
		return true;
	}

	public void Reset()
	{
		_routine.Reset();
		Value = default(T);
	}
}
