/*
 * Wraps a stored TreePathogen record for editing: an index, a quantity, an attached file with its
 * name, and four lookup entries. The constructor maps the record in and, given a project, resolves
 * the four lookup Guids into entries of that project's lookup tables. MapToModelObject writes the
 * entries back as Guids. The attachment bytes get their own handling in both directions, on top of
 * the base mapping.
 */
namespace iSiMAN5.App.Model.Dto
{
    using System;
    using System.Linq;

    using iSiMAN5.App.Model.Base;
    using iSiMAN5.App.Model.Dto.Lookuptables;
    using iSiMAN5.Data.Models;

    public class TreePathogenDto : BaseModelDto<TreePathogen>
    {
        #region "Fields"

        private int _index;
        private int? _quantity;
        /// <summary>
        /// After mapping in, this holds the same array object as the model, because the reference
        /// is assigned, not copied. Editing bytes in place therefore changes both and raises no
        /// event.
        /// </summary>
        private byte[] _attachment;
        private string _attachmentName;

        private PathogenDto _pathogenDto;
        private PathogenLocationDto _pathogenLocationDto;
        private PathogenDirectionDto _pathogenDirectionDto;
        private PathogenImpactDto _pathogenImpactDto;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="pathogen">The TreePathogen model object to use as a source data.</param>
        /// <param name="project">The owning ProjectDto object.</param>
        public TreePathogenDto(TreePathogen pathogen, ProjectDto project) : base(pathogen)
        {
            // A null pathogen skips mapping, so all properties keep their defaults and the lookups
            // stay null.
            if (pathogen != null)
            {
                MapFromModelObject(project);
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Maps data from the DTO object to the corresponding Model object.
        /// </summary>
        public override void MapToModelObject()
        {
            base.MapToModelObject();

            // The attachment is copied back when exactly one array is null or their bytes differ.
            // With the model holding {1,2,3}, a DTO array of {1,2,3} leaves the model untouched,
            // while {1,2,4} replaces it. A null on one side only replaces the model's attachment
            // with the DTO's value.
            if (ModelObject != null
                && (ModelObject.Attachment != null || Attachment != null)
                && (ModelObject.Attachment == null || Attachment == null
                    || !ModelObject.Attachment.SequenceEqual(Attachment)))
            {
                ModelObject.Attachment = Attachment;
            }

            // Pathogen and location are read without a null check, so both must be set before this
            // runs or a NullReferenceException is thrown. Direction and impact may be null, and
            // then their Guids are cleared.
            ModelObject.PathogenGuid = PathogenDto.Guid;
            ModelObject.PathogenLocationGuid = PathogenLocationDto.Guid;
            ModelObject.PathogenDirectionGuid = PathogenDirectionDto?.Guid;
            ModelObject.PathogenImpactGuid = PathogenImpactDto?.Guid;
        }

        /// <summary>
        /// Maps data from the Model object to the corresponding DTO object.
        /// </summary>
        public override void MapFromModelObject()
        {
            base.MapFromModelObject();

            if (ModelObject != null)
            {
                // Assigns the model's array by reference. The setter fires PropertyChanged only if
                // this is a different object from the one already held.
                Attachment = ModelObject.Attachment;
            }
        }

        /// <summary>
        /// Mapping runs first through the public override, so the attachment is in place before the
        /// lookup Guids are read from ModelObject.
        /// </summary>
        private void MapFromModelObject(ProjectDto project)
        {
            MapFromModelObject();

            if (project != null)
            {
                // Each Guid is passed to GetLookuptableValue with its lookup DTO type. Without a
                // project all four stay null, and MapToModelObject then needs pathogen and
                // location assigned before it runs.
                PathogenDto = project.GetLookuptableValue<PathogenDto>(ModelObject.PathogenGuid);
                PathogenLocationDto = project.GetLookuptableValue<PathogenLocationDto>(ModelObject.PathogenLocationGuid);
                PathogenDirectionDto = project.GetLookuptableValue<PathogenDirectionDto>(ModelObject.PathogenDirectionGuid);
                PathogenImpactDto = project.GetLookuptableValue<PathogenImpactDto>(ModelObject.PathogenImpactGuid);
            }
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets the TreePathogenAttachment file name.
        /// </summary>
        public string AttachmentName
        {
            get
            {
                return _attachmentName;
            }
            set
            {
                if (String.Equals(_attachmentName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _attachmentName = value;
                OnPropertyChanged(nameof(AttachmentName));
            }
        }

        /// <summary>
        /// Gets or sets the Attachment property value.
        /// </summary>
        public byte[] Attachment
        {
            get { return _attachment; }
            set
            {
                // Arrays compare by reference here, so a new array with identical bytes still
                // counts as a change and raises PropertyChanged. Byte-by-byte comparison happens
                // only in MapToModelObject.
                if (Equals(Attachment, value))
                {
                    return;
                }

                _attachment = value;
                OnPropertyChanged(nameof(Attachment));
            }
        }

        /// <summary>
        /// Gets or sets the Index property value.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index == value)
                {
                    return;
                }

                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        /// <summary>
        /// Gets or sets the Quantity property value.
        /// </summary>
        public int? Quantity
        {
            get { return _quantity; }
            set
            {
                if (Nullable.Equals(Quantity, value))
                {
                    return;
                }

                _quantity = value;
                OnPropertyChanged(nameof(Quantity));
            }
        }

        #region "Lookuptable properties"

        /// <summary>
        /// Gets or sets the PathogenDto property value.
        /// </summary>
        public virtual PathogenDto PathogenDto
        {
            get
            {
                return _pathogenDto;
            }
            set
            {
                // The four lookup properties are virtual, so a derived class can replace their get
                // and set. Each setter compares through the static object.Equals, which treats two
                // nulls as equal.
                if (Equals(_pathogenDto, value))
                {
                    return;
                }

                _pathogenDto = value;
                OnPropertyChanged(nameof(PathogenDto));
            }
        }

        /// <summary>
        /// Gets or sets the PathogenLocationDto property value.
        /// </summary>
        public virtual PathogenLocationDto PathogenLocationDto
        {
            get
            {
                return _pathogenLocationDto;
            }
            set
            {
                if (Equals(_pathogenLocationDto, value))
                {
                    return;
                }

                _pathogenLocationDto = value;
                OnPropertyChanged(nameof(PathogenLocationDto));
            }
        }

        /// <summary>
        /// Gets or sets the PathogenDirectionDto property value.
        /// </summary>
        public virtual PathogenDirectionDto PathogenDirectionDto
        {
            get
            {
                return _pathogenDirectionDto;
            }
            set
            {
                if (Equals(_pathogenDirectionDto, value))
                {
                    return;
                }

                _pathogenDirectionDto = value;
                OnPropertyChanged(nameof(PathogenDirectionDto));
            }
        }

        /// <summary>
        /// Gets or sets the PathogenImpactDto property value.
        /// </summary>
        public virtual PathogenImpactDto PathogenImpactDto
        {
            get
            {
                return _pathogenImpactDto;
            }
            set
            {
                if (Equals(_pathogenImpactDto, value))
                {
                    return;
                }

                _pathogenImpactDto = value;
                OnPropertyChanged(nameof(PathogenImpactDto));
            }
        }

        #endregion

        #endregion
    }
}
