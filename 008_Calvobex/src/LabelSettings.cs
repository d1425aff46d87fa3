internal class LabelSettings
{
    SynchronizedBox<string> building;
    SynchronizedBox<string> direction;
    internal LabelSettings()
    {
        this.building = new SynchronizedBox<string>(string.Empty);
        this.direction = new SynchronizedBox<string>(string.Empty);
    }
    internal string Title
    {
        get{
            return building.Value;
        }
        
        set{
            building.Value = value;
        }
    }
    
    internal string Description
    {
        get{
            return direction.Value;
        }
        
        set{
            direction.Value = value;
        }
    }
}
