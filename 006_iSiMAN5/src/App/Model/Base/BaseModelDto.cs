/*
 * Non-generic base for DTOs that mirror stored entities, so code can handle any of them without
 * knowing the entity type: a Guid plus the contract for copying values to and from the entity and
 * for creating or refreshing it.
 */
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Threading.Tasks;

namespace iSiMAN5.App.Model.Base
{
	public abstract class BaseModelDto : ValidationBase
	{
		public Guid Guid { get { return _guid; } set { if (_guid == value) return; _guid = value; OnPropertyChanged(nameof(Guid)); } }

		public abstract void MapFromModelObject();
		public abstract void MapToModelObject();
		public abstract Task UpdateModel(IRepository repository);
		public abstract BaseEntity GetModelObject();
		public abstract BaseEntity CreateModelObject();

		private Guid _guid;
	}
}
