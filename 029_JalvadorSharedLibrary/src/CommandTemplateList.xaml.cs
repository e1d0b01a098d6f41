using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for CommandTemplateList.xaml
    /// </summary>
    public partial class CommandTemplateList : ItemsControl
    {
        public static readonly DependencyProperty EmptyContentProperty =
            DependencyProperty.Register("EmptyContent", typeof(object),
                                        typeof(CommandTemplateList), new FrameworkPropertyMetadata());
        public object EmptyContent
        {
            get { return GetValue(EmptyContentProperty); }
            set { SetValue(EmptyContentProperty, value); }
        }

        public static readonly DependencyProperty SelectedParameterIndexProperty =
            DependencyProperty.Register("SelectedParameterIndex", typeof(int), typeof(CommandTemplateList),
                                        new FrameworkPropertyMetadata(-1));

        /// <summary>
        /// Parameter count seen at the previous filtering call; it decides whether the next call
        /// narrows currentList or restarts from all variants.
        /// </summary>
        private int _parameterCountFilter;
        /// <summary>
        /// Text of the last entered parameter at the previous call; if it is unchanged and the
        /// count is the same, the lists are not rebuilt.
        /// </summary>
        private string _lastParameter = string.Empty;
        private IntellisenseItem _commandData;

        private ObservableCollection<IntellisenseItem.ParamList> currentList;

        /// <summary> Конструктор класса </summary>
        public CommandTemplateList()
        {
            InitializeComponent();
        }

        /// <summary> Набор данных </summary>
        public IntellisenseItem CommandData
        {
            get { return _commandData; }
            set
            {
                _commandData = value;
                // Value must not be null. ItemsSource is replaced with the full Variants unless it
                // already is that collection, so any narrowed list stops being displayed;
                // currentList is not reset.
                if (!ReferenceEquals(ItemsSource, _commandData.Variants))
                    ItemsSource = _commandData.Variants;
            }
        }

        /// <summary> Идекс выделенного параметра </summary>
        public int SelectedParameterIndex
        {
            get { return (int)GetValue(SelectedParameterIndexProperty); }
            set { SetValue(SelectedParameterIndexProperty, value); }
        }

        /// <summary> Фильтр команд перед выделением </summary>
        /// <param name="parameters"> Список параметров </param>
        /// <param name="paramStr"> Строка с параметрами </param>
        /// <param name="selectedParameterIndex"> Номер выделенного параметра </param>
        public void SelectItemFiltering(List<Span> parameters, string paramStr, int selectedParameterIndex)
        {
            // Requires CommandData to be set and every span to lie inside paramStr. Narrows the
            // variants to those matching the entered numeric parameters and always ends by setting
            // SelectedParameterIndex.
            int currentCount = parameters.Count;

            if (currentCount == _parameterCountFilter)
            {
                string lastParam = string.Empty;
                //При равном количестве введённых параметров выходим, не фильтруя
                if (currentCount > 0)
                {
                    //Если последний параметр не изменился,
                    //то списки параметров оставляем неизменными
                    Span lastSpan = parameters[currentCount - 1];
                    lastParam = paramStr.Substring(lastSpan._pos, lastSpan._length);
                    if (string.CompareOrdinal(lastParam, _lastParameter) == 0)
                    {
                        SelectedParameterIndex = selectedParameterIndex;
                        return;
                    }

                    //или если ввели текст вместо числового параметра, то списки не перестраиваем
                    if (_lastParameter.Length > 0 && lastParam.Length > 0 && !char.IsDigit(lastParam[0]))
                    {
                        SelectedParameterIndex = selectedParameterIndex;
                        _lastParameter = lastParam;
                        return;
                    }
                }

                _lastParameter = lastParam;
            }
            else if (currentCount > 0)
            {
                Span lastSpan = parameters[currentCount - 1];
                _lastParameter = paramStr.Substring(lastSpan._pos, lastSpan._length);
            }
            else
                _lastParameter = string.Empty;

            // When more parameters are entered than last time, the previous result is narrowed
            // further; otherwise filtering restarts from all variants. E.g. 1 parameter left 3
            // variants, so a second parameter filters only those 3; going back to 1 filters all of
            // them again.
            IList<IntellisenseItem.ParamList> paramLists =
                currentList != null &&
                _parameterCountFilter < currentCount
                    ? currentList
                    : _commandData.Variants;

            ObservableCollection<IntellisenseItem.ParamList> newList =
                new ObservableCollection<IntellisenseItem.ParamList>();
            bool validComparing = false;

            foreach (IntellisenseItem.ParamList paramList in paramLists)
            {
                // Set only if the source has at least one variant, so an empty source yields an
                // empty list and no fallback.
                validComparing = true;

                //Проверяем только те варианты, где достаточно параметров для завершаемой команды
                if (currentCount <= paramList.MaxParamCount)
                {
                    //Признак исключения данной команды из итогового списка
                    bool addParamList = false;

                    //Идём по списку из введённых параметров команды
                    int index = 0;
                    foreach (Span span in parameters)
                    {
                        if (index < paramList.Params.Count)
                        {
                            IntellisenseItem.ParamList.Param parameter = paramList.Params[index];

                            // Only numeric template parameters whose input starts with a digit are
                            // compared; text parameters and empty or non-digit input never exclude
                            // a variant. The last entered parameter is a prefix match (typed "1"
                            // keeps a template "12"); earlier ones must match in both length and
                            // text.
                            if (parameter.IsNumber &&
                                //Действия имеют смысл с ненулевой длиной параметра
                                span._length > 0 &&
                                //сравниваем только числовой параметр и только
                                //с ненулевой длиной параметра при вводе в текущем варианте команды
                                char.IsDigit(paramStr[span._pos]))
                            {
                                //Последний параметр при вводе команды
                                if (index == parameters.Count - 1)
                                {
                                    //Введённое начало параметра должно совпадать
                                    //с параметром в варианте команды
                                    if (string.CompareOrdinal(paramStr, span._pos, paramList.Text,
                                                              paramList.Params[index].StartPos, span._length) != 0)
                                    {
                                        addParamList = true;
                                        break;
                                    }
                                }
                                    // Промежуточный параметр при вводе команды
                                else if (parameter.Length != span._length ||
                                         string.CompareOrdinal(paramStr, span._pos, paramList.Text,
                                                               paramList.Params[index].StartPos, span._length) != 0)
                                {
                                    //Длина параметра в шаблоне команды отличается от длины с вводимыми символами с клавиатуры:
                                    //каждый введённый символ клавиатуры приводит к переходу к анализу следующего варианта из списка
                                    addParamList = true;
                                    break;
                                }
                            }

                            index++;
                        }
                    }

                    //Если параметры при вводе команды и в новом варианте совпадает, 
                    //то данный вариант команды преодолевает фильтр и добавляется в итоговый список.
                    if (!addParamList)
                    {
                        newList.Add(paramList);
                    }
                }
            }

            //Если число совпадений при анализе списка команд равно нулю
            IntellisenseItem.ParamList list = null;
            // When nothing matched, the variant with the most parameters is shown instead, so a
            // non-empty source never shows an empty popup; with <= the later of equally long
            // variants wins.
            if (validComparing && newList.Count == 0)
            {
                //Ищем вариант команды с максимальным числом входных параметров
                foreach (IntellisenseItem.ParamList paramList in paramLists)
                {
                    if (list == null ||
                        list.Params.Count <= paramList.Params.Count)
                    {
                        list = paramList;
                    }
                }
            }

            if (list != null)
            {
                newList.Add(list);
            }

            _parameterCountFilter = currentCount;

            //Итоговое перенаправление окна дополнения после фильтра
            IList items = Items;
            // The new list is shown only when it differs from the displayed items. An
            // identical result is discarded, and currentList keeps the previous list.
            if (items == null ||
                newList.Count != items.Count ||
                !items.Cast<object>().SequenceEqual(newList.Cast<object>()))
            {
                currentList = newList;
                // ItemsSource is cleared and the index is set before the new list is assigned, so
                // the new items are generated with the new index already in place.
                ItemsSource = null;
                SelectedParameterIndex = selectedParameterIndex;
                ItemsSource = newList;
            }
            else
            {
                SelectedParameterIndex = selectedParameterIndex;
            }
        }

    }
}
