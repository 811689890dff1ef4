// Stands in for the maker's SolvaVo.Collections string helpers.
namespace SolvaVo.Collections
{
	public static class StringBuilderExtensions
	{
		public static string AddInt(this string _string, uint _value)
		{
			return _string + _value;
		}
	}
}
