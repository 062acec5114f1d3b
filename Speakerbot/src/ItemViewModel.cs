/*
 * Wraps a VoiceProfile for display by copying its Name and Id, and refreshes Name whenever the
 * profile raises PropertyChanged. Equality and hashing depend only on Id, so two items for the
 * same profile compare equal whatever their Name. Call Detach before discarding an item to drop
 * its event subscription.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class ItemViewModel : IEquatable<ItemViewModel> {
    readonly VoiceProfile _profile;

    string _name;

    Guid? _id;

    public string Name {
        get { return _name; }
        set { _name = value; }
    }

    public Guid? Id {
        get { return _id; }
        set { _id = value; }
    }

    public ItemViewModel() {
    }

    public ItemViewModel(VoiceProfile profile) {
        _profile = profile;
        Name = _profile.Name;
        Id = _profile.Id;
        _profile.PropertyChanged += OnProfilePropertyChanged;
    }

    /// <summary>
    /// Any property change on the profile, not only a change to Name, re-reads the name; Id is
    /// never refreshed after construction.
    /// </summary>
    void OnProfilePropertyChanged(object sender, PropertyChangedEventArgs e) {
        Name = _profile.Name;
    }

    public void Detach() {
        if (_profile == null) {
            return;
        }
        _profile.PropertyChanged -= OnProfilePropertyChanged;
    }

    public override string ToString() {
        return Name;
    }

    public override bool Equals(object obj) {
        return Equals(obj as ItemViewModel);
    }

    public bool Equals(ItemViewModel other) {
        if (other is null) {
            return false;
        }

        if (ReferenceEquals(this, other)) {
            return true;
        }

        // Two items without an Id count as equal when their runtime types match, and an item with
        // an Id never equals one without.
        if (this.Id.HasValue != other.Id.HasValue) {
            return false;
        }

        if (this.Id.HasValue && Id != other.Id) {
            return false;
        }

        return GetType() == other.GetType();
    }

    public override int GetHashCode() {
        return Id.GetHashCode();
    }

    public static bool operator == (ItemViewModel left, ItemViewModel right) {
        if (ReferenceEquals(left, null)) {
            return right is null;
        }

        return left.Equals(right);
    }

    public static bool operator != (ItemViewModel left, ItemViewModel right) {
        return !(left == right);
    }
}
