using System.Text;

/// <summary>
/// 带索引的类型描述
/// </summary>
internal sealed class IndexedTypeSpec : TypeSpecBase
{
    #region 构造函数
    public IndexedTypeSpec(TypeContext context, int argumentIndex)
        : base(context)
    {
        this.argumentIndex = argumentIndex;
    }
    #endregion

    #region 字段


    private int argumentIndex;
    #endregion

    #region 属性
    /// <summary>
    /// 索引
    /// </summary>
    public int ArgumentIndex
    {
        get
        {
            return this.argumentIndex;
        }
    }


    /// <summary>
    /// 获取类型种类
    /// </summary>
    public override OrientationOption TypeKind
    {
        get
        {
            return OrientationOption.Custom;
        }
    }

    /// <summary>
    /// 获取显示名称
    /// </summary>
    public override string DisplayName
    {
        get
        {
            return base.DisplayName + this.BuildSuffix();
        }
    }

    /// <summary>
    /// 获取完整显示名称
    /// </summary>
    public override string QualifiedDisplayName
    {
        get
        {
            return base.DisplayName + this.BuildSuffix() + StringDecryptor.DecryptString("_cdStr", 58670) + base.eyo.exo;
        }
    }
    #endregion

    #region  方法

    private string BuildSuffix()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(StringDecryptor.DecryptString("_cdStr", 57849));
        for (int i = 0; i < this.argumentIndex; i++)
        {
            if (i < this.argumentIndex - 1)
            {
                stringBuilder.Append(StringDecryptor.DecryptString("_cdStr", 63338));
            }
        }
        stringBuilder.Append(StringDecryptor.DecryptString("_cdStr", 59256));
        return stringBuilder.ToString();
    }

    internal static int ComputeSelector(int e8)
    {
        switch (e8)
        {
            case 134:
                return -248;
            case 140:
                return -255;
            case 141:
                return -254;
            case 143:
                return -243;
            case 144:
                return -240;
            default:
                return -1;
        }
    }
    #endregion
}
