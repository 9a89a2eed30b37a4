using System.Collections.Generic;

namespace CYLARA
{
    /// <summary>
    /// 表示一个 LingCode 可视化编程项目。
    /// </summary>
    public class LingCodeProject
    {
        public string Name { get; set; }              // 项目名称
        public string Location { get; set; }          // 项目保存路径
        public string ProjectType { get; set; }       // 项目类型（如 WPF、控制台等）
        /// <summary>
        /// The lists start out empty, never null, while the string properties start as null.
        /// </summary>
        public List<DesignerWindow> Windows = new List<DesignerWindow>(); // 多窗口支持
        public List<string> References = new List<string>(); // 引用的 DLL
        public List<string> Assets = new List<string>();     // 项目资源文件
    }
}
