// Stand-in for the host platform's QC value table: a titled table whose rows, one per key, come
// from an XML file of <Value Key="..." DisplayName="..."/> elements and show the value set for
// the key.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NovelQCGeneralControl
{
    public class NovelQCValueTablePanel : GroupBox
    {
        private readonly StackPanel m_rowsPanel = new StackPanel();
        private readonly Dictionary<String, DockPanel> m_rows = new Dictionary<String, DockPanel>();
        private readonly Dictionary<String, TextBlock> m_values = new Dictionary<String, TextBlock>();

        public NovelQCValueTablePanel()
        {
            Content = m_rowsPanel;
        }

        public String QCValueTableDisplayName
        {
            get { return Header as String; }
            set { Header = value; }
        }

        public void LoadTableDataTemplateFile(String strFilePath)
        {
            m_rowsPanel.Children.Clear();
            m_rows.Clear();
            m_values.Clear();

            foreach (XElement element in XDocument.Load(strFilePath).Root.Elements("Value"))
            {
                String strKey = (String)element.Attribute("Key");

                TextBlock name = new TextBlock { Text = (String)element.Attribute("DisplayName"), Width = 180 };
                TextBlock value = new TextBlock();
                DockPanel row = new DockPanel();
                row.Children.Add(name);
                row.Children.Add(value);

                m_rowsPanel.Children.Add(row);
                m_rows[strKey] = row;
                m_values[strKey] = value;
            }
        }

        public void SetValueData(String strKey, String strValue)
        {
            if (m_values.ContainsKey(strKey))
            {
                m_values[strKey].Text = strValue;
            }
        }

        public void HideValueData(String strKey, bool bHide)
        {
            if (m_rows.ContainsKey(strKey))
            {
                m_rows[strKey].Visibility = bHide ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
