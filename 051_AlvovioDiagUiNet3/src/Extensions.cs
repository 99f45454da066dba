/*
 * Holds two general helpers. One checks by reflection whether an object's type has a property of a
 * given name. The other is an in-place, stable, bottom-up merge sort for ObservableCollection that
 * reorders only through Move, so bound views get move notifications. Sort doubles the block size
 * on each pass and calls Merge for each adjacent pair of sorted halves.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Generic non-control specific reuable extensions should be placed here.  Others should have
	/// their own extensions classes in their files.
	/// </summary>
	public static class Extensions
	{
		public static bool HasProperty(this DispatcherObject dispatcherObject, string propertyName)
		{
			return HasProperty(propertyName, dispatcherObject);
		}

		private static bool HasProperty(string propertyName, object obj)
		{
			PropertyInfo[] propertyInfos = obj.GetType().GetProperties();

			// Case-sensitive exact match over the type's public properties.
			var result = propertyInfos.Where(propertyInfo => propertyInfo.Name.Equals(propertyName)).Any();

			return result;
		}

		public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
		{			
			int n = collection.Count;
			// Block sizes run from 2 up to 2^30, so this handles collections of up to 2^30 items.
			for (int merge_size = 1; merge_size < 31; merge_size++)
			{
				int block_size = (1 << merge_size);
				int block1_size = block_size / 2;

				for (int block1_index = 0; block1_index < n; block1_index += block_size)
				{
					// Example, n=5. Pass 1 merges [0,1] and [2,3]; at index 4 block2_size=1 <= 1
					// stops it. Pass 2 merges [0..1] with [2..3]. Pass 3 has block_size 8 and half
					// 4, and block2_size=min(5,8)=5 > 4 merges [0..3] with [4].
					int block2_size = Math.Min(n - block1_index, block_size);
					if (block2_size <= block1_size)
					{
						break;
					}
					int block2_index = block1_index + block1_size;
					Merge<T>(collection, comparison, block1_index, block1_size, block2_index, block2_size - block1_size);
				}
			}
		}

		private static void Merge<T>(ObservableCollection<T> collection, Comparison<T> comparison, int block1_index, int block1_size, int block2_index, int block2_size)
		{
			while (block1_size > 0 && block2_size > 0)
			{
				// Strict > leaves equal items in their original order, which keeps the sort
				// stable.
				if (comparison(collection[block1_index], collection[block2_index]) > 0)
				{
                    try
                    {
						// Moving the right-hand head before the left-hand head shifts the rest of
						// the left block right by one. Both indices therefore advance while the
						// left count stays the same.
						collection.Move(block2_index, block1_index);
					}
					catch ( Exception )
					{
					}
					block1_index++;
					block2_index++;
					block2_size--;
				}
				else
				{
					block1_index++;
					block1_size--;
				}
			}
		}
	}
}
