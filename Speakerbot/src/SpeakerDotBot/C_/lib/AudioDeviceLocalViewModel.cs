/*
 * Presents a SpeechProfile as a list item with a display name and an optional Guid key, and keeps
 * the name in step with the profile. The model constructor copies Name and Id and subscribes to
 * the profile's PropertyChanged event, and Detach removes that subscription. Equality and hashing
 * use only Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


public class AudioDeviceLocalViewModel : IEquatable<AudioDeviceLocalViewModel>
{
    readonly SpeechProfile _model;
    string name         ;
    Guid?  id;
  
    public string DisplayName      
    { 
        get => this.name      ; 
        set => this.name = value;
    }
    public Guid? Id  
    { 
        get => this.id        ; 
        set => this.id = value           ;
    }
  
    public AudioDeviceLocalViewModel()
    {
    }
  
    /// <summary>
    /// Throws NullReferenceException if model is null, because Name is read before any check.
    /// </summary>
    public AudioDeviceLocalViewModel(SpeechProfile model)
    {
        this._model = model;
        this.DisplayName = model.Name;
        this.Id = (Guid?)(model.Id);

        model.PropertyChanged += this.ModelPropertyChanged;
    }

    /// <summary>
    /// Ignores which property changed, so any change re-reads Name, while Id is never refreshed.
    /// </summary>
    private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        this.DisplayName = this._model.Name;
    }

    public void Detach()
    {
        // Instances built with the parameterless constructor have no model and nothing to
        // unsubscribe.
        if (this._model == null) return;

        this._model.PropertyChanged -= this.ModelPropertyChanged;
    }

    public override bool Equals(object obj) => this.Equals(obj as AudioDeviceLocalViewModel);

    public bool Equals(AudioDeviceLocalViewModel other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        if (this.GetType() != other.GetType())
            return false;
        // A null Id matches only another null Id, because HasValue is compared as well, so null
        // and Guid.Empty differ.
        return this.Id.GetValueOrDefault() == other.Id.GetValueOrDefault() && this.Id.HasValue == other.Id.HasValue;
    }

    public override int GetHashCode() => this.Id.GetHashCode();

    public static bool operator ==(AudioDeviceLocalViewModel left, AudioDeviceLocalViewModel right)
    {
        return left is null ? right is null : left.Equals(right);
    }
  
    public static bool operator !=(AudioDeviceLocalViewModel left, AudioDeviceLocalViewModel right)
    {
        return !(left == right);
    }
  
    public override string ToString() => this.DisplayName;
}
