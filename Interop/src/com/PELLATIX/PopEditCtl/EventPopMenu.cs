namespace com.PELLATIX.PopEditCtl
{
    /// <summary>
    /// 下拉菜单事件:item为当前文本或过滤表达式,ReStr为True时取消后续处理
    /// </summary>
    public delegate void EventPopMenu(object sender, string item, ref bool ReStr);
}
