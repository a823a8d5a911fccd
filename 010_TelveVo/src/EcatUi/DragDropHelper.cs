using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace TelveVo.EcatUi
{
  /// <summary>
  /// Builds drag data objects so model lists and URLs can be dropped on other programs.
  /// </summary>
  class DragDropHelper
  {
    /// <summary>
    /// A null url gives a data object with only the model id and url formats, which other programs
    /// can ignore.
    /// </summary>
    public static DataObject GetModelDataObject(string url, string name,
      List<int> modelIds, string[] urlArray)
    {
      DataObject data;
      if (url != null)
      {
        data = GetUrlDataObject(url, name);
      }
      else
      {
        data = new DataObject();
      }
      if (modelIds != null)
      {
        data.SetData("VcSimModelIds", modelIds);
      }
      if (urlArray != null)
      {
        data.SetData("VcSimModelUrls", urlArray);
      }
      return data;
    }
    //See:
    //The Complete Idiot's Guide to the Windows Clipboard
    // http://www.codeproject.com/useritems/ClipboardGuide.asp
    public static DataObject GetUrlDataObject(
      string url, string name)
    {
      MemoryStream ms;
      MemoryStream ms2;

      //FileGroupDescriptor Structure
      //See:
      //http://msdn.microsoft.com/library/default.asp?
      //url=/library/en-us/com/htm/clipboard_1akr.asp
      //Filename size is restricted to 260 bytes
      Encoding encoding = Encoding.Default;
      // The name is written in the ANSI code page, so name plus ".url" must encode to fewer than
      // 260 bytes to fit the 260-byte file name field starting at offset 76.
      byte[] fileName = encoding.GetBytes(name + ".url");
      byte[] descriptor = new byte[336];
      fileName.CopyTo(descriptor, 76);
      descriptor[0] = 0x01;
      descriptor[4] = 0x40;
      descriptor[5] = 0x80;
      descriptor[72] = 0x78;

      string urlContent =
        "[InternetShortcut]" + Environment.NewLine +
        "URL=" + url + Environment.NewLine;
      byte[] urlData = encoding.GetBytes(urlContent);
      // The descriptor advertises one file; FileContents supplies its body as an Internet shortcut
      // file.
      ms = new MemoryStream(descriptor);
      // UniformResourceLocator is given the URL as a null-terminated string.
      byte[] textData = encoding.GetBytes(url + '\0');
      ms2 = new MemoryStream(textData);
      MemoryStream ms3 = new MemoryStream(urlData);
      DataObject data2 = new DataObject();
      data2.SetData("FileGroupDescriptor", ms);
      data2.SetData("FileContents", ms3);
      data2.SetData("UniformResourceLocator", ms2);
      return data2;
    }
  }
}
