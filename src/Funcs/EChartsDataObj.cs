namespace LogBao
{
    // 每个筛选tab的分析数据
    public class EChartsDataObj
    {
        // 分析数据js文件的地址
        public string FS_DataFilePath { get; set; }
        // 分组的域名，安全分析用
        public string FS_domain { get; set; }
    }
}
