namespace Circuit
{
    /// <summary>
    /// The scopes on the circuit.
    /// </summary>
    public partial class CirSim
    {
        /// <summary>
        /// Puts a scope on the circuit: it measures this circuit from the next analysis on.
        /// </summary>
        public void AddScope(Scope scope)
        {
            scope.FinalSetSimulation(this);
            scope.HighlightChanged += SetScopeHighlights;
            scope.PropertyChanged += HandleScopePropertyChanged;
            _scopeList.Add(scope);
            OnScopeListChanged();
        }

        /// <summary>
        /// The scopes, in the order they were added.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Scope> Scopes => _scopeList;
    }
}
