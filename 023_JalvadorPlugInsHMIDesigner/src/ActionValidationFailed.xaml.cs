/*
 * Shows the design items that failed validation, each paired with its list of errors, as the
 * list's item source. It also exposes SettingValidateDesignOnUpload as a bool dependency property,
 * so the value can take part in WPF binding.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
namespace Jalvador.PlugIns.HMIDesigner;

public partial class ActionValidationFailed : UserControl
{
	/// <summary>
	/// The property defaults to false when no value has been set.
	/// </summary>
	public static readonly DependencyProperty SettingValidateDesignOnUploadProperty = DependencyProperty.Register("SettingValidateDesignOnUpload", typeof(bool), typeof(ActionValidationFailed), new PropertyMetadata(BoxedBool.False));

	public bool SettingValidateDesignOnUpload
	{
		get
		{
			return (bool)GetValue(SettingValidateDesignOnUploadProperty);
		}
		set
		{
			SetValue(SettingValidateDesignOnUploadProperty, value);
		}
	}

	public ActionValidationFailed(List<Tuple<DesignItem, List<JalvadorValidationError>>> items)
	{
		InitializeComponent();
		// The caller's list is used directly as the item source, without a copy.
		__ItemsList.ItemsSource = items;
	}
}
