using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib
{
  public abstract partial class Sector
  {
    #region Index

    /// <summary>
    /// Holds value for the <see cref="Index"/> property.
    /// </summary>
    private uint _index = 1;

    /// <summary>
    /// Gets or sets sector's index.
    /// </summary>
    public uint Index
    {
      get
      {
        return _index;
      }
      set
      {
        if (_index != value)
        {
          _index = value;
          NotifyPropertyChanged("Index");
        }
      }
    }

    #endregion

    #region Name

    /// <summary>
    /// Holds value for the <see cref="Name"/> property.
    /// </summary>
    private string _name = string.Empty;

    /// <summary>
    /// Gets or sets sector's name.
    /// </summary>
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        if (_name != value)
        {
          _name = value;
          NotifyPropertyChanged("Name");
        }
      }
    }

    #endregion

    #region OutputType

    /// <summary>
    /// Holds value for the <see cref="OutputType"/> property.
    /// </summary>
    private OutputType _outputType;

    /// <summary>
    /// Gets or sets output type configuration. It can be <see cref="OutputType.Points"/> or Cam Link.
    /// </summary>
    public virtual OutputType OutputType
    {
      get
      {
        return _outputType;
      }
      set
      {
        if (_outputType != value)
        {
          // The undo action is recorded before the field changes so that it captures the old
          // value.
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<OutputType>
                                       (
                                         GetType().GetProperty("OutputType")
                                       , value
                                       , _outputType)
                                       );
          _outputType = value;
          NotifyPropertyChanged("OutputType");
        }
      }
    }

    #endregion

    #region MovementType

    /// <summary>
    /// Holds value for the <see cref="MoveType"/> property.
    /// </summary>
    private MovementType _moveType;

    /// <summary>
    /// Gets or sets movement type.
    /// </summary>
    public virtual MovementType MoveType
    {
      get
      {
        return _moveType;
      }
      set
      {
        // Passes even when the value is unchanged as long as Move is null, so the constructor can
        // build the first Move object.
        if (_moveType != value || Move == null) //NOTE: we should be able to set movement type, even if it's the same movement type as in the model.
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<MovementType>(
            GetType().GetProperty("MoveType"), value, _moveType));

          _moveType = value;

          switch (_moveType)
          {
            case MovementType.None:
              Move = new Movement_None(_undoManager);
              break;
            case MovementType.CAM:
              Move = new Movement_CAM(_undoManager);
              break;
            case MovementType.CAMBOX:
              Move = new Movement_CAMBOX(_undoManager);
              break;
            default:
              Move = new Movement_None(_undoManager);
              break;
          };

          NotifyPropertyChanged("MoveType");
        }
      }
    }

    #endregion

    #region ProfileParameters
    /// <summary>
    /// Holds value for the <see cref="Move"/> property.
    /// </summary>
    private Movement _move;

    /// <summary>
    /// Gets movement properties view model.
    /// </summary>
    public Movement Move
    {
      get
      {
        return _move;
      }
      private set
      {
        // The handler is moved from the old Move object to the new one, so that an old Move cannot
        // keep notifying this sector.
        if (!ReferenceEquals(_move, value))
        {
          if (_move != null)
          {
            _move.PropertyChanged -= OnMovePropertyChanged;
          }

          _move = value;
          OnMovePropertyChanged(null);

          if (_move != null)
          {
            _move.PropertyChanged += OnMovePropertyChanged;
          }
        }
      }
    }

    protected virtual void OnMovePropertyChanged(string propertyName)
    {
      // Simple update of the Sector is fine.
      NotifyPropertyChanged("Move");
    }

    private void OnMovePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      OnMovePropertyChanged(e.PropertyName);
    }
    #endregion

    #region TableLength

    /// <summary>
    /// Holds value for the <see cref="TableLength"/> property.
    /// </summary>
    private uint _tableLength = 101;

    /// <summary>
    /// Gets or sets Table length value.
    /// </summary>
    public virtual uint TableLength
    {
      get
      {
        return _tableLength;
      }
      set
      {
        if (_tableLength != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<uint>(
            GetType().GetProperty("TableLength"), value, _tableLength));
          _tableLength = value;
          NotifyPropertyChanged("TableLength");
        }
      }
    }

    #endregion

    #region TableStart

    /// <summary>
    /// Holds value for the <see cref="TableStart"/> property.
    /// </summary>
    private uint _tableStart = 1000;

    /// <summary>
    /// Gets or sets table start point.
    /// </summary>
    public virtual uint TableStart
    {
      get
      {
        return _tableStart;
      }
      set
      {
        if (_tableStart != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<uint>(
            GetType().GetProperty("TableStart"), value, _tableStart));
          _tableStart = value;
          NotifyPropertyChanged("TableStart");
        }
      }
    }

    #endregion
    #region Offset

    /// <summary>
    /// Holds value for the <see cref="Offset"/> property.
    /// </summary>
    private double _offset;

    /// <summary>
    /// Gets or sets the offset with tool units.
    /// </summary>
    public virtual double Offset
    {
      get
      {
        return _offset;
      }
      set
      {
        if (_offset != value)
        {
          _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>
                                          (
                                            GetType().GetProperty("Offset")
                                          , value
                                          , _offset)
                                       );

          _offset = value;
          NotifyPropertyChanged("Offset");
        }
      }
    }

    #endregion
    #region OutputGenerator

    /// <summary>
    /// Holds value for the <see cref="OutputGenerator"/> property.
    /// </summary>
    private IOutputGenerator _outputGenerator;

    /// <summary>
    /// Gets generator responsible for generation of sector visualization data and table values.
    /// </summary>
    public virtual IOutputGenerator OutputGenerator 
    {
      get
      {
        return _outputGenerator;
      }
    }

    protected void SetOutputGenerator(IOutputGenerator outputGenerator)
    {
      _outputGenerator = outputGenerator;
    }
    #endregion
  }
}
