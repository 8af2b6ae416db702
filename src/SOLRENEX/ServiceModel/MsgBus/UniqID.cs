/*
 * Hands out increasing ids under a lock and never returns 0; past int.MaxValue the count runs
 * through the negative values and then goes from -1 to 1.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
	public static class UniqID
	{
		private static int id = 0;
		private static object locker = new object();

		public static int Generate()
		{
			lock (locker)
			{
				id++;
				if (id == 0) id = 1;
				return id;
			}
		}
	}
}
