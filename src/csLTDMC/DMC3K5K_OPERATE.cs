namespace csLTDMC;

/// <summary>雷赛 DMC 全局操作回调委托。</summary>
public delegate uint DMC3K5K_OPERATE(nint operate_data);
