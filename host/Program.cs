using UnityEngine;

namespace Metal.Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
		}
	}
}
