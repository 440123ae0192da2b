/*
 * Defines combinable stream attribute bit flags; each member except None occupies its own single
 * bit.
 */
using System;
using JaldaRel.Log;

namespace JaldaRel.FileSystem.NTFS
{
		#region "数据类型和预定义枚举类型以及静态类"
        [FlagsAttribute()]
        public enum FileStreamAttributes
        {
            None=0,
            ModifiedWhenRead = 1,
            ContainsSecurity = 2,
            ContainsProperties = 4,
            Sparse = 8
        }

		#endregion
}
