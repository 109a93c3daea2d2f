/*
 * Typed list of ProjectFile entries built on CollectionBase and tied to its owning ProjectDocument
 * through the Project property. Add stamps that owner onto each file as it goes in, so Project
 * must be set before files are added. Changing Project later does not update files already in the
 * list.
 */
namespace XProjectDom
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Xml.Serialization;
    /// <summary>
    /// Code kp文件列表
    /// </summary>
    public class ProjectFileList : CollectionBase
    {
        /// <summary>
        /// Owner passed to every file at Add time; null until Project is set.
        /// </summary>
        private ProjectDocument myProject = null;

        /// <summary>
        /// 所属的Code kp消息
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public ProjectDocument Project
        {
            // XmlIgnore keeps the owning document out of XML serialization of the list.
            get { return myProject; }
            set { myProject = value; }
        }

        /// <summary>
        /// 取Code kp文件
        /// </summary>
        public ProjectFile this[int index]
        {
            get { return (ProjectFile)List[index]; }
        }

        /// <summary>
        /// 增加一个Code kp文件
        /// </summary>
        public int Add(ProjectFile file)
        {
            // The owner is assigned before the insert, so a file added while Project is null gets
            // a null Project.
            file.Project = myProject;
            return List.Add(file);
        }

        /// <summary>
        /// 移除一个Code kp文件
        /// </summary>
        public void Remove(ProjectFile file)
        {
            List.Remove(file);
        }

        /// <summary>
        /// 移除一个Code kp文件
        /// </summary>
        public void RemoveByFileName(string fileName)
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet; every match is removed, not just the first.
            for (int i = Count - 1; i >= 0; i--)
            {
                ProjectFile file = (ProjectFile)List[i];
                // Entries without a full path never match.
                if (file.FullFileName != null)
                {
                    string fn = System.IO.Path.GetFileName(file.FullFileName);
                    // Only the file-name part is compared, ignoring case; for example,
                    // C:\src\Form1.cs matches "form1.CS".
                    if (string.Compare(fn, fileName, true) == 0)
                    {
                        List.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// 取一个Code kp文件的列表位置
        /// </summary>
        public int IndexOf(ProjectFile file)
        {
            return List.IndexOf(file);
        }
    }
}
