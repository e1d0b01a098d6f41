/*
 * Keeps elements ordered by line number and shifts or drops them as lines are inserted or deleted.
 * Add, Insert and Move are hidden behind private members, so callers using this type place
 * elements through AddSorted.
 */
using System.Xml;

namespace Jalvador.SharedLibrary
{
	public class CodeLineElementCollection<tElement> : ObservableCollectionEx<tElement> where tElement : CodeLineElement
	{
        /// <summary>
        /// Writes one wrapper element and lets each item add its own attributes inside it, in the
        /// collection's current order.
        /// </summary>
        public virtual void SaveAsXml(XmlWriter sw, string xmlElementName)
		{
			sw.WriteStartElement(xmlElementName);
			foreach(CodeLineElement element in this)
			{
				element.SaveAsXml(sw);
			}
			sw.WriteEndElement();
		}
		public tElement GetAtLine(int line)
		{
			foreach(tElement element in this)
			{
				if(element.Line == line)
				{
					return element;
				}
			}

			return null;
		}

		public int AddSorted(tElement newElement)
		{
			int i = 0;
			foreach(var element in this)
			{
				if(element.Line > newElement.Line)
				{
					break;
				}
				i++;
			}
			Insert(i, newElement);
			return i;
		}

		private new void Add(tElement c)
		{
			base.Add(c);
		}

		private new void Insert(int index, tElement c)
		{
			base.Insert(index, c);
		}

		private new void Move(int oldIndex, int newIndex)
		{
			base.Move(oldIndex, newIndex);
		}

		public void AdjustLineNumbers(int startLine, int lineCountChange)
		{
			if(lineCountChange == 0)
			{
				return;
			}

			if(lineCountChange > 0)
			{
				foreach(var element in this)
				{
					if (element.Line >= startLine)
					{
						element.Line += lineCountChange;
					}
				}
			}
			else
			{
				int minusOffset = startLine - lineCountChange;
				for(int i = 0; i < this.Count; i++)
				{
					var element = this[i];
					if(element.Line >= startLine)
					{
						if(element.Line < minusOffset && lineCountChange < 0)
						{
							this.RemoveAt(i);
							// Steps back so the element that slid into slot i after the removal is
							// not skipped.
							i--;
						}
						else
						{
							element.Line += lineCountChange;
						}
					}
				}
			}
		}
	}
}
