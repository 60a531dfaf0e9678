namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Base of the parts a thing is built from. The constructor calls Reset, so a component's
    /// starting values live in its Reset.
    /// </summary>
    public abstract class ThingComponent : IThingComponent
    {
        public Thing Owner { get; private set; }
        public bool IsEnabled { get; set; }

        public virtual string Name
        {
            get { return GetType().Name; }
        }

        protected ThingComponent(Thing owner)
        {
            Owner = owner;
            IsEnabled = true;
            Reset();
        }

        public abstract void Reset();

        public virtual void Dispose()
        {
            IsEnabled = false;
        }
    }
}
