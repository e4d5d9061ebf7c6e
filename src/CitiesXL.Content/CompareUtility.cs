/*
 * Orders references by nullness only: null sorts first unless nullAfterInstance, and two nulls or
 * two instances return 0.
 */
namespace CitiesXL.Content
{
	public static class CompareUtility
	{
		public static int CompareToNull(object left, object right, bool nullAfterInstance)
		{
			if (left == null)
			{
				if (right == null)
					return 0;

				if (!nullAfterInstance)
					return -1;
				else
					return 1;
			}
			else if (right == null)
			{
				if (!nullAfterInstance)
					return 1;
				else
					return -1;
			}

			return 0;
		}
	}
}
