// Replacement for the outside framework: the pair with First and Second (global, so it wins over System.Tuple), and SBS.Core's name for it.
public class Tuple<T1, T2>
{
	public T1 First;
	public T2 Second;

	public Tuple(T1 first, T2 second)
	{
		First = first;
		Second = second;
	}
}

namespace SBS.Core
{
	public class SBSTuple<T1, T2> : Tuple<T1, T2>
	{
		public SBSTuple(T1 first, T2 second) : base(first, second)
		{
		}
	}
}
