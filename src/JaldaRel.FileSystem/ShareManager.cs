using JaldaRel.Log;

namespace JaldaRel.FileSystem
{
    /// <summary>
    /// 共享级别.
    /// </summary>
    internal enum ShareInfoLevel
    {
        /// <summary>
        /// 共享名
        /// </summary>
        NamesOnly = 0,
        /// <summary>
        /// 共享名，共享类型与共享说明
        /// </summary>
        NameTypeAndComment = 1,
        /// <summary>
        /// 共享名，共享类型与共享说明，Path，授予共享的用户数
        /// </summary>
        NameTypeCommentPathAndUsers = 2,
        /// <summary>
        /// 共享名，共享类型与共享说明，Path，授予共享的用户数， Reserved
        /// </summary>
        NameTypeCommentPathUsersAndReserved = 502,
        /// <summary>
        /// 共享名，共享类型与共享说明，Path，授予共享的用户数， Reserved， SecurityDescriptor
        /// </summary>
        Full = 503
    }

    /// <summary>
    /// 共享类型枚举.
    /// </summary>
    internal enum SHARE_TYPE : uint
    {
        /// <summary>
        /// 磁盘驱动器，是一个共享磁盘的树结构
        /// </summary>
        STYPE_DISKTREE = 0,
        /// <summary>
        /// 打印队列
        /// </summary>
        STYPE_PRINTQ = 1,
        /// <summary>
        /// 通信设备
        /// </summary>
        STYPE_DEVICE = 2,
        /// <summary>
        /// 距进程间共享对象
        /// </summary>
        STYPE_IPC = 3,
        /// <summary>
        /// 特殊性共享.
        /// </summary>
        STYPE_SPECIAL = 0x80000000,
    }
}
