/*
 * Implements the entity mapping for one entity type T, copying values in either direction between
 * the DTO and its ModelObject with the MapTo extension. UpdateModel reloads or swaps the entity
 * and then copies it into the DTO. CreateModelObject builds a fresh entity and fills it from the
 * DTO.
 */
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Threading.Tasks;

namespace iSiMAN5.App.Model.Base
{
	public class BaseModelDto<T> : BaseModelDto where T : BaseEntity
	{
		public BaseModelDto(T modelObject)
		{
			ModelObject = modelObject;
		}

		public T ModelObject { get { return _modelObject; } set { if (Equals(_modelObject, value)) return; _modelObject = value; OnPropertyChanged(nameof(ModelObject)); } }

		/// <summary>
		/// Refreshes the bound entity from the repository first, so the values copied into the DTO
		/// are the stored ones.
		/// </summary>
		public override async Task UpdateModel(IRepository repository)
		{
			await repository.RefreshEntityAsync(ModelObject);
			MapFromModelObject();
		}

		public virtual void UpdateModel(T modelObject)
		{
			ModelObject = modelObject;
			MapFromModelObject();
		}

		public override void MapFromModelObject()
		{
			if (ModelObject != null)
				ModelObject.MapTo(typeof(T), this, GetType());
		}

		public override void MapToModelObject()
		{
			if (ModelObject != null)
				this.MapTo(GetType(), ModelObject, typeof(T));
		}

		/// <summary>
		/// Also rebinds ModelObject and takes the entity's Guid before copying the DTO's values
		/// onto it.
		/// </summary>
		public virtual void MapToModelObject(T modelObject)
		{
			ModelObject = modelObject;
			Guid = modelObject.Guid;
			MapToModelObject();
		}

		public override BaseEntity GetModelObject()
		{
			return ModelObject;
		}

		public override BaseEntity CreateModelObject()
		{
			// T needs a public parameterless constructor, or this throws. Afterwards the DTO stays
			// bound to the new entity.
			T modelObject = Activator.CreateInstance<T>();
			MapToModelObject(modelObject);

			return modelObject;
		}

		private T _modelObject;
	}
}
